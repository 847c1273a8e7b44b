/*
 * Gives each built-in layout a shared string key, so that layouts can be picked by key rather than
 * by repeated literals.
 */
namespace JalvaNor.Cobra.Game.View.Region.Layout
{
  public static class DefaultLayouts
  {
    public const string FREE = "free";
    public const string DECK = "deck";
    public const string HAND = "hand";
    public const string ADVANCEDHAND = "advancedhand";
    public const string PILE = "pile";
    public const string TRICKPILE = "trickpile";
    public const string OPENSTACK = "openstack";
    /// <summary>
    /// The constant's name differs from its value, and matching uses the value groupedhand.
    /// </summary>
    public const string GROUPLAYOUT = "groupedhand";
    public const string DIRTYHAND = "dirtyhand";
    public const string CROSSLAYOUT = "crosslayout";
  }

}
