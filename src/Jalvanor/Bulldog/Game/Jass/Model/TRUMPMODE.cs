namespace JalvaNor.Bulldog.Game.Jass.Model
{
    /// <summary>
    /// How a round is played: with a trump suit, top-down, bottom-up, or passed on (shove). NONE is
    /// the default, so a round without a chosen mode reads as default(TRUMPMODE).
    /// </summary>
    public enum TRUMPMODE
    {
        NONE = 0,
        TRUMP,
        OBENABE,
        UNDENUFE,
        SHOVE
    }
}
