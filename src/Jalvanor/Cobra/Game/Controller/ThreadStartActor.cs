/*
 * Actor that computes its action on a background thread. GetAction stops any earlier worker and
 * hands a Copy of the state to a new thread, which calls DoWork repeatedly until doWork is
 * cleared. CancelGetAction clears the flag and joins the thread.
 */
using System;
using System.Threading;
using JalvaNor.Cobra.Game.Model;
using UnityEngine;

namespace JalvaNor.Cobra.Game.Controller {
    public abstract class ThreadStartActor : LinkedActor {

        private Thread workerThread = null;
        /// <summary>
        /// Volatile, so the worker loop sees a clear made from another thread.
        /// </summary>
        private volatile bool doWork = false;

        public abstract GameAction GetActionResult();

        public ThreadStartActor() : base(null, false) { }

        public override void GetAction(GameState state) {
            if (workerThread != null) {
                StopThread();
            }
            // The worker gets its own copy and never touches the state the controller holds.
            GameState workerState = state.Copy();
            doWork = true;
            workerThread = new Thread(StartWorking);
            workerThread.Start(workerState);
            // Spins until the thread is running or the flag has already been cleared.
            do {} while(!workerThread.IsAlive && doWork);
            base.GetAction(state);
        }

        public override void CancelGetAction() {
            StopThread();
            base.CancelGetAction();
        }

        protected void StopWorking() {
            doWork = false;
        }

        protected void StopThread() {
            StopWorking();
            if (workerThread != null) {
                // Join blocks until the current DoWork call returns.
                workerThread.Join();
                workerThread = null;
            }
        }


        private void StartWorking(object stateObject) {
            GameState state = stateObject as GameState;
            if (state == null) {
                return;
            }
            try {
                while (doWork) {
                    DoWork(state);
                }
            } catch (Exception exc) {
                // An exception ends the worker loop and is logged.
                doWork = false;
                Debug.LogError(exc.Message + "\n" + exc.StackTrace);
            }
        }

        protected abstract void DoWork(GameState state);

    }
}
