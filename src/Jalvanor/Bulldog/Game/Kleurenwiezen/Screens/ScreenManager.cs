/*
 * Keeps a linked list of screens in which only the first one is shown. New screens can be pushed
 * to the front, which hides the old front, or added at the back to wait. Removing the front screen
 * brings the next one forward. Every hide and show goes through SwitchScreens, and a flag makes
 * these run one at a time. The callbacks report when a screen is added, removed, shown or hidden,
 * and the add and remove callbacks fire at once, before the animations finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen.Screens
{
    public class ScreenManager : MonoBehaviour
    {
        private LinkedList<IScreen> _screens = new LinkedList<IScreen>();
        private bool _animating;

        public Action<IScreen> OnShowScreen;
        public Action<IScreen> OnHideScreen;
        public Action<IScreen> OnScreenAdded;
        public Action<IScreen> OnScreenRemoved;

        /// <summary>
        /// The constructor is private, so instances come only from Create, which places the manager
        /// on a new GameObject.
        /// </summary>
        private ScreenManager() { }

        public static ScreenManager Create()
        {
            GameObject gameObj = new GameObject("ScreenManager");
            return gameObj.AddComponent<ScreenManager>();
        }

        public bool Contains(IScreen s)
        {
            return _screens.Contains(s);
        }

        public void AddFrontScreen(IScreen s)
        {
            if (Contains(s))
                return;

            IScreen oldFront = null;
            _screens.AddFirst(s);
            // The old front is read after inserting, from the node that now follows the new one.
            if (_screens.First.Next != null)
                oldFront = _screens.First.Next.Value;

            StartCoroutine(SwitchScreens(oldFront, s));
            if (OnScreenAdded != null)
                OnScreenAdded(s);
        }

        public void AddScreen(IScreen s)
        {
            if (Contains(s))
                return;

            _screens.AddLast(s);
            // A screen added behind others only waits in the list. It is shown only when it is the
            // first and only screen.
            if (_screens.Count == 1)
                StartCoroutine(SwitchScreens(null, s));

            if (OnScreenAdded != null)
                OnScreenAdded(s);
        }

        public void RemoveScreen(IScreen s)
        {
            if (!Contains(s))
                return;

            // Removing a screen behind the front needs no animation, only the list change.
            if (_screens.First.Value == s)
            {
                IScreen newFront = null;
                if (_screens.First.Next != null)
                    newFront = _screens.First.Next.Value;

                // The coroutine's first step runs at once, before the Remove below. So, while no
                // other switch is running, the flag is already set.
                StartCoroutine(SwitchScreens(s, newFront));
            }
            _screens.Remove(s);

            if (OnScreenRemoved != null)
                OnScreenRemoved(s);
        }

        private IEnumerator SwitchScreens(IScreen oldFront, IScreen newFront)
        {
            // Waits until any switch still running has finished.
            while (_animating)
            {
                yield return null;
            }

            _animating = true;
            
            if (oldFront != null)
            {
                yield return StartCoroutine (oldFront.Hide(this));
                if (OnHideScreen != null)
                    OnHideScreen(oldFront);
            }

            if (newFront != null)
            {
                // Init runs before every show, not only the first, so screens that must set up
                // once need their own check.
                newFront.Init(this);
                yield return StartCoroutine (newFront.Show(this));
                if (OnShowScreen != null)
                    OnShowScreen(newFront);
            }

            _animating = false;
        }
    }
}
