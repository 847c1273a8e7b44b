#pragma warning disable 1591
namespace Jalvanor.Thylacine.Commons.Managers
{
   [System.FlagsAttribute]
  public enum AudioChannelType
  {
    NONE = 0,
    //Channels Settable to any other category (or even back into themselves)
    GameInterface = 1 << 0,
    GameEngine = 1 << 1,
    //Categories
    Game = GameInterface | GameEngine,
    /// <summary>
    /// Interface is bit 2, value 4, and Game is 1 | 2 = 3. ALL = 127 sets bits 0 to 6.
    /// </summary>
    Interface = 1 << 2,
    //Misc
    ALL = 127
  }

}
#pragma warning restore 1591
