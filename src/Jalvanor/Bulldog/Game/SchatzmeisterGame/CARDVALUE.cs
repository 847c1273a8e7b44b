namespace JalvaNor.Bulldog.Game.SchatzmeisterGame
{
    /// <summary>
    /// Values of the "rank" property of the cards that Schatzmeister gives another role.
    /// </summary>
    public enum CARDVALUE
    {
        TEN = 10,
        JACK = 11
    }
}
