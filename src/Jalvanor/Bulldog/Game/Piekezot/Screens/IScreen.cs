using System.Collections;

namespace JalvaNor.Bulldog.Game.Piekezot.Screens
{
    /// <summary>
    /// A screen that ScreenManager stacks: Initialize before every show, then Show/Hide as coroutines.
    /// </summary>
    public interface IScreen
    {
        void Initialize(ScreenManager screenManager);

        IEnumerator Show(ScreenManager screenManager);

        IEnumerator Hide(ScreenManager screenManager);
    }
}
