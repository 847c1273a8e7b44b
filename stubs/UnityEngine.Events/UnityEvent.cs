// Stand-in for the engine's UnityEngine.Events: UnityAction delegates and UnityEvent with runtime
// listeners (AddListener, RemoveListener, RemoveAllListeners, Invoke) and the persistent calls that
// a scene or prefab file wires (a component's method by name, called first).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>The listener list shared by the event forms. Invoke calls a copy of the list, so a
    /// listener may add or remove listeners while it runs.</summary>
    public abstract class UnityEventBase
    {
        internal readonly List<System.Delegate> listeners = new List<System.Delegate>();
        /// <summary>The wired calls: a component and the name of its method.</summary>
        internal readonly List<KeyValuePair<Object, string>> persistent = new List<KeyValuePair<Object, string>>();

        /// <summary>A copy with the wired calls only (runtime listeners are not saved), their targets
        /// mapped to the copy's objects.</summary>
        internal UnityEventBase CloneMapped(System.Func<Object, Object> map)
        {
            UnityEventBase copy = (UnityEventBase)System.Activator.CreateInstance(GetType());
            foreach (KeyValuePair<Object, string> p in persistent) copy.persistent.Add(new KeyValuePair<Object, string>(map(p.Key), p.Value));
            return copy;
        }

        protected void InvokePersistent(object arg)
        {
            foreach (KeyValuePair<Object, string> p in persistent.ToArray())
            {
                if (p.Key is MonoBehaviour && p.Key) Host.InvokeByName((MonoBehaviour)p.Key, p.Value, arg);
            }
        }

        protected void Add(System.Delegate d) { if (d != null) listeners.Add(d); }

        protected void Remove(System.Delegate d) { listeners.Remove(d); }

        protected List<System.Delegate> Snapshot() { return new List<System.Delegate>(listeners); }

        public void RemoveAllListeners() { listeners.Clear(); }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { InvokePersistent(null); foreach (UnityAction a in Snapshot()) a(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
    }

    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> a in Snapshot()) a(arg0, arg1); }
    }
}
