/*
 * Keeps an ordered list of screens whose first entry is the one shown, and runs hide and show
 * transitions as coroutines. AddFrontScreen puts a screen in front and swaps it with the previous
 * front. AddScreen queues a screen at the back and shows it only when the list was empty.
 * RemoveScreen hides the front screen and shows the next one. SwitchScreens serializes transitions
 * through _bAnimating, so a second switch waits until the first has finished both its Hide and its
 * Show. The add and remove events fire as soon as the list changes; the show and hide events fire
 * only after each animation completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Piekezot.Screens
{
    public class ScreenManager : MonoBehaviour
    {
        #region Lifetime

        private ScreenManager()
        {
        }

        /// <summary>
        /// With a private constructor, Create is the way in: it makes a GameObject named
        /// ScreenManager and adds this component to it.
        /// </summary>
        public static ScreenManager Create()
        {
            GameObject gameObject = new GameObject("ScreenManager");

            return gameObject.AddComponent<ScreenManager>();
        }

        #endregion Lifetime

        public Action<IScreen> OnShowScreen;
        public Action<IScreen> OnHideScreen;
        public Action<IScreen> OnAddScreen;
        public Action<IScreen> OnRemoveScreen;

        private LinkedList<IScreen> _screenLList = new LinkedList<IScreen>();

        private bool _bAnimating = false;

        #region API

        public bool Contains(IScreen screen)
        {
            return this._screenLList.Contains(screen);
        }

        public void AddFrontScreen(IScreen screen)
        {
            if (this._screenLList.Contains(screen) == true)
            {
                return;
            }

            IScreen oldScreen = null;

            this._screenLList.AddFirst(screen);

            // After AddFirst, the old front screen, if any, sits in First.Next.
            if (this._screenLList.First.Next != null)
            {
                oldScreen = this._screenLList.First.Next.Value;
            }

            this.StartCoroutine(this.SwitchScreens(oldScreen, screen));

            if (this.OnAddScreen != null)
            {
                this.OnAddScreen(screen);
            }
        }

        public void AddScreen(IScreen screen)
        {
            if (this._screenLList.Contains(screen) == true)
            {
                return;
            }

            this._screenLList.AddLast(screen);

            if (this._screenLList.Count == 1)
            {
                this.StartCoroutine(this.SwitchScreens(null, screen));
            }

            if (this.OnAddScreen != null)
            {
                this.OnAddScreen(screen);
            }
        }

        public void RemoveScreen(IScreen screen)
        {
            if (this._screenLList.Contains(screen) == false)
            {
                return;
            }

            // Removing a screen that is not in front changes only the list and starts no
            // transition.
            if (this._screenLList.First.Value == screen)
            {
                IScreen newScreen = null;

                if (this._screenLList.First.Next != null)
                {
                    newScreen = this._screenLList.First.Next.Value;
                }

                // The next screen is read before Remove, while the removed screen is still First.
                this.StartCoroutine(this.SwitchScreens(screen, newScreen));
            }

            this._screenLList.Remove(screen);

            if (this.OnRemoveScreen != null)
            {
                this.OnRemoveScreen(screen);
            }
        }

        public IEnumerator SwitchScreens(IScreen oldScreen, IScreen newScreen)
        {
            // Checks again every frame until the running switch clears the flag.
            while (this._bAnimating == true)
            {
                yield return null;
            }

            this._bAnimating = true;

            if (oldScreen != null)
            {
                yield return this.StartCoroutine(oldScreen.Hide(this));

                if (this.OnHideScreen != null)
                {
                    this.OnHideScreen(oldScreen);
                }
            }

            if (newScreen != null)
            {
                newScreen.Initialize(this);

                yield return this.StartCoroutine(newScreen.Show(this));

                if (this.OnShowScreen != null)
                {
                    this.OnShowScreen(newScreen);
                }
            }

            this._bAnimating = false;
        }

        #endregion API
    }
}
