// Stand-in for UnityEngine.Events: UnityEvent and UnityAction. Listeners are kept in order; a copied event
// (Instantiate) keeps its listeners, re-pointed at the copies like persistent calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<Delegate> calls = new List<Delegate>();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        /// <summary>
        /// Only the first matching entry is removed, so a listener added twice still runs once;
        /// Unity removes every matching entry.
        /// </summary>
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { foreach (var d in calls.ToArray()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0) { foreach (var d in calls.ToArray()) ((UnityAction<T0>)d)(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => calls.Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (var d in calls.ToArray()) ((UnityAction<T0, T1>)d)(arg0, arg1); }
    }
}
