using System.Collections;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen.Screens
{
    /// <summary>
    /// A screen that ScreenManager stacks: Init before every show, then Show/Hide as coroutines.
    /// </summary>
    public interface IScreen
    {
        void Init(ScreenManager screens);

        IEnumerator Show(ScreenManager screens);

        IEnumerator Hide(ScreenManager screens);
    }
}
