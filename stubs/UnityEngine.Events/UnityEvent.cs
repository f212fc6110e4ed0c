// Stand-in for UnityEngine.Events: a UnityEvent calls its listeners in order; the host adds the ones a scene would
// wire as persistent listeners, and Instantiate points those inside a cloned hierarchy at the clone.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        private List<Delegate> listeners = new List<Delegate>();

        protected void Add(Delegate listener) => listeners.Add(listener);

        protected void Remove(Delegate listener) => listeners.Remove(listener);

        protected void InvokeAll(params object[] args)
        {
            foreach (var listener in listeners.ToArray())
            {
                try
                {
                    listener.DynamicInvoke(args);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        internal void CopyListeners(UnityEventBase from, Func<Delegate, Delegate> map) => listeners = from.listeners.ConvertAll(d => map(d));
    }

    /// <summary>
    /// Holds only listeners added at run time, unlike Unity's UnityEvent, which also calls the
    /// persistent listeners serialized with a scene.
    /// </summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke() => InvokeAll();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0) => InvokeAll(arg0);
    }
}
