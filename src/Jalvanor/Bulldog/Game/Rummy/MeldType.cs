namespace JalvaNor.Bulldog.Game.Rummy
{
    /// <summary>
    /// What a set of cards on the table is: no meld, a group of one rank, a sequence in one suit,
    /// or cards laid off on a meld already on the table.
    /// </summary>
    public enum MeldType
    {
        NO_MELD,
        GROUP,
        SEQUENCE,
        LAYOFF
    }
}
