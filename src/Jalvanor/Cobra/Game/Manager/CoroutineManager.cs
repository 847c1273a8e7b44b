using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using System.Collections;

namespace JalvaNor.Cobra.Game.Manager
{
    // This is just a redirection to the CoroutineManager of Thylacine because we can't access it's assembly
    public static class CoroutineManager
    {
        /// <summary>
        /// Starts the coroutine.
        /// </summary>
        /// <param name="routine">Routine.</param>
        public static void StartCoroutine(IEnumerator routine)
        {
            // By default the routine runs on the shared Thylacine coroutine host.
            StartCoroutine(routine, false);
        }

        /// <summary>
        /// Starts the coroutine.
        /// </summary>
        /// <param name="routine">Routine.</param>
        /// <param name="instant">If set to <c>true</c> the routine is run to completion immediately.</param>
        public static void StartCoroutine(IEnumerator routine, bool instant)
        {
            // With instant set, the routine is run to its end in this call, and any yielded value,
            // including a wait, is skipped rather than waited for.
            if (!instant)
            {
                MonoSingleton<Jalvanor.Thylacine.Commons.Managers.CoroutineManager>.Instance.StartCoroutine(routine);
            }
            else
            {
                while (routine.MoveNext());
            }
        }

        /// <summary>
        /// Stops routine.
        /// </summary>
        /// <param name="routine">Routine.</param>
        public static void StopCoroutine(IEnumerator routine)
        {
            MonoSingleton<Jalvanor.Thylacine.Commons.Managers.CoroutineManager>.Instance.StopCoroutine(routine);
        }
    }
}
