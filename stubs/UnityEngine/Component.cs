// Stand-in for Unity's Component, Behaviour and MonoBehaviour: lookups, enabled state, messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Component : Object
    {
        /// <summary>
        /// Still returns the object after the component is destroyed, whereas Unity throws a
        /// MissingReferenceException on that access.
        /// </summary>
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true, awoken, enabledState;

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (awoken && gameObject.activeInHierarchy) SetEnabledState(value);
            }
        }

        public bool isActiveAndEnabled => enabledField && gameObject.activeInHierarchy;

        /// <summary>Awake once, then OnEnable when enabled; the object is active in the hierarchy.</summary>
        internal void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
            if (enabledField && !destroyed && gameObject.activeInHierarchy) SetEnabledState(true);
        }

        internal void SetEnabledState(bool on)
        {
            if (enabledState == on) return;
            enabledState = on;
            Send(on ? "OnEnable" : "OnDisable");
        }

        static readonly Dictionary<(Type, string, Type), MethodInfo> messages = new Dictionary<(Type, string, Type), MethodInfo>();

        /// <summary>The message method a script declares, without parameters or with one of the type given.</summary>
        internal static MethodInfo FindMessage(Type type, string message, Type parameter = null)
        {
            if (messages.TryGetValue((type, message, parameter), out MethodInfo m)) return m;
            Type[] parameters = parameter == null ? Type.EmptyTypes : new[] { parameter };
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
            }
            return messages[(type, message, parameter)] = m;
        }

        /// <summary>Calls a Unity message (Awake, Update, ...) if this script declares it. Exceptions are not swallowed.</summary>
        internal object Send(string message) => Send(message, null, null);

        /// <summary>Calls a Unity message that takes one argument (OnParticleCollision(GameObject), ...) if this script declares it.</summary>
        internal object Send(string message, object argument) => Send(message, argument.GetType(), argument);

        object Send(string message, Type parameter, object argument)
        {
            if (!(this is MonoBehaviour)) return null;
            MethodInfo m = FindMessage(GetType(), message, parameter);
            if (m == null) return null;
            try
            {
                return m.Invoke(this, parameter == null ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                // Unwraps the reflection wrapper and rethrows the script's own exception, with its
                // stack trace kept, to whoever caused the message. Unity instead logs an exception
                // thrown in a message and carries on.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public static void print(object message) => Debug.Log(message);

        /// <summary>
        /// The stub starts the routine whatever the state of its object. Unity refuses to start a
        /// coroutine on an inactive object and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { routine = routine, owner = this };
            coroutines.Add(co);
            co.Advance();
            return co;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in coroutines) co.done = true;
            coroutines.Clear();
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>A running IEnumerator: null waits a frame, WaitForSeconds scaled time, a nested routine or AsyncOperation its end.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        object waitingOn;
        float resumeAt;

        bool Waiting()
        {
            switch (waitingOn)
            {
                case WaitForSeconds _: return Time.time < resumeAt;
                case Coroutine c: return !c.done;
                case AsyncOperation op: return !op.isDone;
                default: return false;
            }
        }

        /// <summary>Runs the routine up to its next yield, unless what it waits for is not over.</summary>
        internal void Advance()
        {
            if (done || Waiting()) return;
            if (!routine.MoveNext())
            {
                done = true;
                owner.coroutines.Remove(this);
                return;
            }
            waitingOn = routine.Current;
            if (waitingOn is WaitForSeconds w) resumeAt = Time.time + w.seconds;
            else if (waitingOn is IEnumerator nested) waitingOn = owner.StartCoroutine(nested);
        }
    }
}
