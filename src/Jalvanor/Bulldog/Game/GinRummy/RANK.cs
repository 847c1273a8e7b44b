namespace JalvaNor.Bulldog.Game.GinRummy
{
    /// <summary>
    /// Card ranks by their rank number (ace 1 to king 13), as the rank sort order reads them.
    /// </summary>
    public enum RANK
    {
        Ace = 1,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        Nine,
        Ten,
        Jack,
        Queen,
        King
    }
}
