/*
 * Base screen that ScreenManager drives through IScreen. Initialize keeps the manager. Show
 * activates the object and starts the Enter animation on every ScreenItem beneath it. Hide starts
 * their Exit animation and deactivates the object afterwards. Each coroutine ends only after
 * DelayShow or DelayHide seconds, and the manager waits that long before firing its event or
 * starting the next transition.
 */
using System.Collections;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Piekezot.Screens
{
    public class ScreenBase : BaseReferenceObject, IScreen
    {
        public float DelayShow;
        public float DelayHide;

        protected ScreenManager _screenManager;

        #region Lifetime

        public ScreenBase() : base()
        {
        }

        #endregion Lifetime

        #region Screen implementation

        public virtual void Initialize(ScreenManager screenManager)
        {
            this._screenManager = screenManager;
        }

        public virtual IEnumerator Show(ScreenManager screenManager)
        {
            this.gameObject.SetActive(true);

            // Passing true includes inactive children; each item ignores phases it is not flagged
            // for.
            ScreenItem[] screenItems = this.GetComponentsInChildren<ScreenItem>(true);

            foreach (ScreenItem screenItem in screenItems)
            {
                screenItem.Animate(ScreenItem.Phase.Enter);
            }

            yield return new WaitForSeconds(this.DelayShow);
        }

        public virtual IEnumerator Hide(ScreenManager screenManager)
        {
            ScreenItem[] screenItems = this.GetComponentsInChildren<ScreenItem>(true);

            foreach (ScreenItem screenItem in screenItems)
            {
                screenItem.Animate(ScreenItem.Phase.Exit);
            }

            yield return new WaitForSeconds(this.DelayHide);

            this.gameObject.SetActive(false);
        }

        #endregion Screen implementation
    }
}
