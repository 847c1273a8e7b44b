namespace JalvaNor.Bulldog.StateGame
{
    /// <summary>
    /// What a list of cards on the table makes in the rummy games: nothing, a group of one rank,
    /// or a sequence of one suit.
    /// </summary>
    public enum MeldType
    {
        NONE,
        GROUP,
        SEQUENCE
    }
}
