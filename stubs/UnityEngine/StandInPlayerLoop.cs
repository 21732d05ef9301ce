// Stand-in for Unity's player loop, Time and DefaultExecutionOrder: one Step() is one 1/60 s frame (Start, FixedUpdate,
// Update, coroutines, particles, LateUpdate, then the destroys of the frame; as in Unity, a script added during the frame
// gets its Start just before its first Update or LateUpdate). Scripts run by ascending execution order, in creation order
// within one order. Reset() drops every object, for tests.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class StandInPlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        internal static bool quitRequested;
        static float fixedAccumulator;

        /// <summary>Stand-in parts with state of their own (devices, registries) clear it here.</summary>
        internal static event Action OnReset;

        internal static void QueueDestroy(Object obj, float at) => destroyQueue.Add((obj, at));

        /// <summary>Adds a new script after those of its execution order or a lower one.</summary>
        internal static void Add(MonoBehaviour m)
        {
            int order = Order(m);
            behaviours.Insert(behaviours.FindLastIndex(b => Order(b) <= order) + 1, m);
        }

        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();

        static int Order(MonoBehaviour m)
        {
            Type type = m.GetType();
            if (!orders.TryGetValue(type, out int order))
            {
                orders[type] = order = ((DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder)))?.order ?? 0;
            }
            return order;
        }

        /// <summary>Runs one frame. Returns false once Application.Quit() was called, after OnApplicationQuit and the scene's unload.</summary>
        public static bool Step()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = 1f / 60f;
            Time.unscaledTime += Time.unscaledDeltaTime;
            Time.realtimeSinceStartup += Time.unscaledDeltaTime;
            Time.deltaTime = Time.unscaledDeltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;

            RunStarts();
            fixedAccumulator += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            for (int i = 0; fixedAccumulator >= Time.fixedDeltaTime && i < 8; i++)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
            }
            Time.deltaTime = frameDelta;
            RunStarts();
            Broadcast("Update");
            foreach (MonoBehaviour m in behaviours.ToArray())
            {
                if (m.destroyed) continue;
                foreach (Coroutine co in m.coroutines.ToArray()) co.Advance();
            }
            ParticleSystem.SimulateAll(Time.deltaTime);
            RunStarts();
            Broadcast("LateUpdate");
            RunDestroys();
            if (!quitRequested) return true;
            quitRequested = false;
            foreach (MonoBehaviour m in behaviours.ToArray()) if (!m.destroyed && m.awoken) m.Send("OnApplicationQuit");
            Unload();
            return false;
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour m in behaviours.ToArray())
                {
                    if (m.started || m.destroyed || !m.awoken || !m.isActiveAndEnabled) continue;
                    m.started = true;
                    any = true;
                    if (m.Send("Start") is System.Collections.IEnumerator routine) m.StartCoroutine(routine);
                }
            }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour m in behaviours.ToArray())
            {
                if (m.started && !m.destroyed && m.isActiveAndEnabled) m.Send(message);
            }
        }

        static void Unload()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || go.transform.parent != null) continue;
                try { go.DestroyNow(); }
                catch (Exception) { }
            }
        }

        static void RunDestroys()
        {
            var due = destroyQueue.Where(d => d.at <= Time.time).ToList();
            destroyQueue.RemoveAll(d => d.at <= Time.time);
            foreach (var (obj, _) in due) Object.DestroyImmediate(obj);
            behaviours.RemoveAll(m => m.destroyed);
        }

        /// <summary>
        /// Unloads every object as a scene unload does (OnDisable, OnDestroy; errors there are dropped), so
        /// they compare equal to null from now on, and resets time and the stand-ins' state.
        /// </summary>
        public static void Reset()
        {
            Unload();
            foreach (GameObject go in objects) go.destroyed = true;
            foreach (MonoBehaviour m in behaviours) m.destroyed = true;
            objects.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            quitRequested = false;
            fixedAccumulator = 0;
            Time.frameCount = 0;
            Time.time = Time.unscaledTime = Time.realtimeSinceStartup = Time.timeSinceLevelLoad = 0;
            Time.deltaTime = Time.unscaledDeltaTime = 1f / 60f;
            Time.timeScale = 1;
            Time.fixedDeltaTime = 0.02f;
            OnReset?.Invoke();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float unscaledDeltaTime { get; internal set; } = 1f / 60f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1;
    }

    /// <summary>The order a script class runs in among the others (lower first, 0 when not given).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) { this.order = order; }

        public int order { get; }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool done;

        public bool allowSceneActivation { get; set; } = true;

        /// <summary>As in Unity, a loaded scene held back with allowSceneActivation = false is not done until it is allowed.</summary>
        public bool isDone
        {
            get { return done && allowSceneActivation; }
            internal set { done = value; }
        }
    }
}
