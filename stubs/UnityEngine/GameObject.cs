// Stand-in for Unity's GameObject: components, active state with Awake/OnEnable/OnDisable, Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        bool active = true;

        public Transform transform { get; private set; }
        /// <summary>
        /// Any int is kept. Unity accepts only layers 0 to 31 and reports an error for any other
        /// value.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted. Unity throws when the tag set is not defined in the Tag Manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false, true) { }

        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0, true)
        {
            foreach (Type t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        internal GameObject(string name, bool rect, bool activeSelf)
        {
            this.name = name;
            active = activeSelf;
            transform = rect ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            StandInPlayerLoop.objects.Add(this);
        }

        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.active || t.gameObject.isAsset) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            var before = ActiveStates();
            active = value;
            ApplyActivation(before);
        }

        /// <summary>Each object of the tree with whether it is active in the hierarchy.</summary>
        internal List<(GameObject go, bool wasActive)> ActiveStates()
        {
            var list = new List<(GameObject, bool)>();
            Collect(this, list);
            return list;
        }

        static void Collect(GameObject go, List<(GameObject, bool)> list)
        {
            list.Add((go, go.activeInHierarchy));
            foreach (Transform child in go.transform.children.ToArray()) Collect(child.gameObject, list);
        }

        /// <summary>Runs Awake/OnEnable on what became active and OnDisable on what became inactive.</summary>
        internal static void ApplyActivation(List<(GameObject go, bool wasActive)> before)
        {
            foreach (var (go, wasActive) in before)
            {
                bool now = go.activeInHierarchy;
                if (now == wasActive) continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is Behaviour b) || b.destroyed) continue;
                    if (now) b.Wake();
                    else
                    {
                        b.SetEnabledState(false);
                        (b as MonoBehaviour)?.StopAllCoroutines();
                    }
                }
            }
        }

        /// <summary>Awake and OnEnable of a new tree (a clone), parents first.</summary>
        internal void WakeTree()
        {
            ApplyActivation(ActiveStates().Select(p => (p.go, false)).ToList());
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first required type is read. Unity's RequireComponent can name up to
                // three types, and Unity adds each one that is missing.
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            }
            Component c = AttachUnwoken(type);
            if (activeInHierarchy && c is Behaviour b) b.Wake();
            return c;
        }

        internal Component AttachUnwoken(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            InitSerializedFields(c);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour m) StandInPlayerLoop.Add(m);
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour b)
            {
                if (activeInHierarchy) b.SetEnabledState(false);
                if (b.awoken) b.Send("OnDestroy");
            }
            (c as MonoBehaviour)?.StopAllCoroutines();
            c.destroyed = true;
            components.Remove(c);
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy)
            {
                var before = ActiveStates();
                active = false;
                ApplyActivation(before);
            }
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (Component c in components.ToArray())
            {
                if (c is Behaviour b && b.awoken) b.Send("OnDestroy");
                (c as MonoBehaviour)?.StopAllCoroutines();
                c.destroyed = true;
            }
            transform.SetParentSilently(null);
            destroyed = true;
            StandInPlayerLoop.objects.Remove(this);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Gather(this, includeInactive, list);
            return list.ToArray();
        }

        static void Gather<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children) Gather(child.gameObject, includeInactive, list);
        }

        /// <summary>An active object by name, or by a path "a/b/c" (a leading "/" means a root object).</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            bool rooted = name.StartsWith("/");
            foreach (GameObject go in StandInPlayerLoop.objects)
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                int i = parts.Length - 2;
                for (; i >= 0; i--)
                {
                    t = t.parent;
                    if (t == null || t.name != parts[i]) break;
                }
                if (i < 0 && (!rooted || t.parent == null)) return go;
            }
            return null;
        }
    }
}
