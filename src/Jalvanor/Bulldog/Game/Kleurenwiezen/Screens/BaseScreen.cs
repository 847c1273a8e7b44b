/*
 * Base for the kleurenwiezen screens driven by ScreenManager. Show activates the object, starts
 * the Enter animation on every ScreenItem below it, inactive ones included, then waits _delayShow.
 * Hide starts Exit, waits _delayHide and only then deactivates. The wait lets the exit animations
 * play before the object is switched off.
 */
using System.Collections;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen.Screens
{
    public class BaseScreen : BaseRefObject, IScreen
    {
        protected ScreenManager _screens;

        public float _delayShow = 0;
        public float _delayHide = 0;

        public virtual void Init(ScreenManager screens)
        {
            _screens = screens;
        }

        public virtual IEnumerator Show(ScreenManager screens)
        {
            gameObject.SetActive(true);
            ScreenItem[] items = GetComponentsInChildren<ScreenItem>(true);
            foreach (ScreenItem item in items)
                item.Animate(ScreenItem.Phase.Enter);

            yield return new WaitForSeconds(_delayShow);
        }

        public virtual IEnumerator Hide(ScreenManager screens)
        {
            ScreenItem[] items = GetComponentsInChildren<ScreenItem>(true);
            foreach (ScreenItem item in items)
                item.Animate(ScreenItem.Phase.Exit);

            yield return new WaitForSeconds(_delayHide);
            gameObject.SetActive(false);
        }
    }
}
