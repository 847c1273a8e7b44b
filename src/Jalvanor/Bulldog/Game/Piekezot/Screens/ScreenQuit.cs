/*
 * Plain screen that uses ScreenBase's show and hide behaviour unchanged.
 */
namespace JalvaNor.Bulldog.Game.Piekezot.Screens
{
    public class ScreenQuit : ScreenBase
    {
        #region Lifetime

        public ScreenQuit() : base()
        {
        }

        #endregion Lifetime
    }
}
