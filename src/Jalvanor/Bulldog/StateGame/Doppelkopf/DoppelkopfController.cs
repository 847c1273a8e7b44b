namespace JalvaNor.Bulldog.StateGame.Doppelkopf
{
    /// <summary>
    /// Empty class with no members.
    /// </summary>
    public class DoppelkopfController
    {
    }
}
