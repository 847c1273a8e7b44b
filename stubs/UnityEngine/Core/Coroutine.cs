// Stand-in for the engine's coroutines and yield instructions: null, WaitForSeconds,
// WaitForEndOfFrame, WaitForFixedUpdate, nested IEnumerators and Coroutines, custom instructions.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// Step has no case for this instruction, so the coroutine resumes on the next frame as with
    /// yield null. Unity waits for the next physics step.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        readonly Coroutine parent;
        internal string methodName;
        internal bool finished;
        float resumeAt = -1f;
        bool atEndOfFrame;
        Coroutine waitingFor;
        IEnumerator custom;
        int steppedFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, Coroutine parent)
        {
            this.owner = owner;
            this.routine = routine;
            this.parent = parent;
        }

        internal bool IsRunning(IEnumerator r) { return ReferenceEquals(routine, r) || (waitingFor != null && waitingFor.IsRunning(r)); }

        internal void Stop()
        {
            finished = true;
            if (waitingFor != null) waitingFor.Stop();
            owner.coroutines.Remove(this);
        }

        /// <summary>Called by the frame loop; endOfFrame is true in the end-of-frame phase.</summary>
        internal void Tick(bool endOfFrame)
        {
            if (finished) return;
            if (owner.destroyed || owner.gameObject == null || !owner.gameObject.activeInHierarchy)
            {
                Stop();
                return;
            }
            if (atEndOfFrame != endOfFrame) return;
            if (!endOfFrame && steppedFrame == Time.frameCount) return;
            if (waitingFor != null && !waitingFor.finished) return;
            if (custom != null && custom.MoveNext()) return;
            if (resumeAt >= 0f && Time.time < resumeAt) return;
            Step();
        }

        internal void Step()
        {
            resumeAt = -1f;
            atEndOfFrame = false;
            waitingFor = null;
            custom = null;
            steppedFrame = Time.frameCount;
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                finished = true;
                owner.coroutines.Remove(this);
                return;
            }
            object current = routine.Current;
            if (current is WaitForSeconds) resumeAt = Time.time + ((WaitForSeconds)current).seconds;
            else if (current is WaitForEndOfFrame) atEndOfFrame = true;
            else if (current is Coroutine) waitingFor = (Coroutine)current;
            else if (current is CustomYieldInstruction) custom = (IEnumerator)current;
            else if (current is IEnumerator)
            {
                Coroutine nested = new Coroutine(owner, (IEnumerator)current, this);
                owner.coroutines.Add(nested);
                waitingFor = nested;
                nested.Step();
                if (nested.finished) waitingFor = null;
            }
        }
    }
}
