/*
 * Screen with no behaviour of its own beyond ScreenBase's show and hide.
 */
namespace JalvaNor.Bulldog.Game.Piekezot.Screens
{
    public class ScreenRoundFinished : ScreenBase
    {
        #region Lifetime

        public ScreenRoundFinished() : base()
        {
        }

        #endregion Lifetime
    }
}
