// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with run-time listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Holds the run-time listeners. A listener whose target is a destroyed Object is skipped, as in Unity.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners() => listeners.Clear();

        internal IEnumerable<Delegate> LiveListeners()
        {
            foreach (Delegate d in listeners.ToArray())
            {
                if (d.Target is Object o && o == null) continue;
                yield return d;
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);

        public void RemoveListener(UnityAction call) => listeners.RemoveAll(d => d.Equals(call));


        /// <summary>
        /// Only listeners added in code run. Unity also calls the persistent listeners set in the
        /// Inspector, which this stub does not store.
        /// </summary>
        public void Invoke()
        {
            foreach (Delegate d in LiveListeners()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);


        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in LiveListeners()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
