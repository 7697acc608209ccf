// Stand-in for the engine's UnityEvent family: listener lists invoked in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract partial class UnityEventBase
    {
        internal List<Delegate> listeners = new List<Delegate>();

        protected void Add(Delegate d) { listeners.Add(d); }
        /// <summary>
        /// Removes only the first equal listener, unlike Unity, which removes every runtime
        /// listener with the same target and method.
        /// </summary>
        protected void Remove(Delegate d) { listeners.Remove(d); }
        protected void Call(params object[] args)
        {
            foreach (var d in listeners.ToArray())
            {
                // A listener's exception is logged here and later listeners still run, unlike
                // Unity, where the exception propagates out of Invoke.
                try { d.DynamicInvoke(args); }
                catch (System.Reflection.TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
            }
        }

        /// <summary>A copy for an instantiated hierarchy: listeners bound to copied objects are bound to the copies.</summary>
        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.listeners = new List<Delegate>();
            foreach (var d in listeners) copy.listeners.Add((Delegate)Object.CopyValue(d, map));
            return copy;
        }
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { Call(); }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { Call(arg0); }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { Call(arg0, arg1); }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { Call(arg0, arg1, arg2); }
    }
}
