namespace JalvaNor.Bulldog.Game.Jass.Model
{
    /// <summary>
    /// The Swiss suits, in the order of the SUIT values they map to (JassSuitHelper).
    /// </summary>
    public enum JASSSUIT
    {
        NONE = 0,
        SHIELDS,
        FLOWERS,
        ACORNS,
        BELLS
    }
}
