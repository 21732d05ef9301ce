// Stand-in for Unity's UnityEngine.Object: names, Unity's "destroyed equals null" rule, Destroy and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Lacks GetInstanceID and FindObjectOfType, which Unity's Object has.
    /// </summary>
    public class Object
    {
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        /// <summary>
        /// Unity returns the instance ID here; this uses the reference's hash instead.
        /// </summary>
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>Takes effect at the end of the frame (or after t seconds), as in Unity.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            StandInPlayerLoop.QueueDestroy(obj, Time.time + t);
        }

        /// <summary>
        /// A Transform falls to the last branch and is only flagged destroyed; Unity refuses to
        /// destroy a Transform and logs an error.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c && !(c is Transform)) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        /// <summary>
        /// Does nothing; Unity keeps the target's root object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static Object Instantiate(Object original) => Instantiate(original, null, false);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
            => (T)Instantiate((Object)original, parent, instantiateInWorldSpace);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Instantiate(original, position, rotation, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, t => { t.position = position; t.rotation = rotation; });
        }

        static Object Instantiate(Object original, Transform parent, bool worldSpace)
        {
            Transform src = SourceTransform(original);
            if (src == null) return Clone(original, parent, null);
            Vector3 pos = src.position;
            Quaternion rot = src.rotation;
            return Clone(original, parent, t =>
            {
                if (parent == null || worldSpace) { t.position = pos; t.rotation = rot; }
            });
        }

        static Transform SourceTransform(Object o) => o is GameObject g ? g.transform : (o as Component)?.transform;

        /// <summary>
        /// Clones a GameObject (or a component's GameObject) with its children and components. Serialized
        /// fields are copied; references into the cloned tree point at the clones. The clone is placed,
        /// then woken (Awake/OnEnable) when active.
        /// </summary>
        static Object Clone(Object original, Transform parent, Action<Transform> place)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject cloneGo = CloneTree(srcGo, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            }
            cloneGo.name = srcGo.name + "(Clone)";
            Transform ct = cloneGo.transform, st = srcGo.transform;
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            ct.SetParentSilently(parent);
            place?.Invoke(ct);
            cloneGo.WakeTree();
            return original is GameObject ? cloneGo : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform, src.activeSelf);
            go.layer = src.layer;
            go.tag = src.tag;
            go.isStatic = src.isStatic;
            map[src] = go;
            map[src.transform] = go.transform;
            Transform st = src.transform, t = go.transform;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if (st is RectTransform sr) ((RectTransform)t).CopyRect(sr);
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component cc = go.AttachUnwoken(c.GetType());
                if (c is Behaviour b) ((Behaviour)cc).enabledField = b.enabledField;
                map[c] = cc;
            }
            foreach (Transform child in st.children)
            {
                GameObject childClone = CloneTree(child.gameObject, map);
                childClone.transform.SetParentSilently(t);
                childClone.transform.localPosition = child.localPosition;
                childClone.transform.localRotation = child.localRotation;
                childClone.transform.localScale = child.localScale;
            }
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> serializedCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> clonedCache = new Dictionary<Type, FieldInfo[]>();
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static bool IsCore(Type t) => t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);

        static List<Type> Chain(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && !IsCore(t); t = t.BaseType) chain.Insert(0, t);
            return chain;
        }

        /// <summary>The fields Unity serializes, base class first: public or [SerializeField], not static, readonly or [NonSerialized], of a type Unity serializes.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (serializedCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
            var list = new List<FieldInfo>();
            foreach (Type t in Chain(type))
            {
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType)) list.Add(f);
                }
            }
            return serializedCache[type] = list.ToArray();
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
            return IsSerializableElement(t);
        }

        static bool IsSerializableElement(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsGenericTypeDefinition) return false;
            if (t.Assembly == typeof(Object).Assembly) return t.IsValueType || t.GetConstructor(Type.EmptyTypes) != null;
            return t.IsSerializable && (t.IsValueType || t.GetConstructor(Type.EmptyTypes) != null);
        }

        /// <summary>What Instantiate copies: the serialized fields of game classes, every field of a stand-in component.</summary>
        static FieldInfo[] ClonedFields(Type type)
        {
            if (type.Assembly != typeof(Object).Assembly) return SerializedFields(type);
            if (clonedCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
            var list = new List<FieldInfo>();
            foreach (Type t in Chain(type)) list.AddRange(t.GetFields(Declared));
            return clonedCache[type] = list.ToArray();
        }

        /// <summary>
        /// As Unity's serializer does for a new component: null serialized strings, arrays, lists and
        /// serializable classes become empty ones.
        /// </summary>
        internal static void InitSerializedFields(object obj, int depth = 0)
        {
            // Nesting is cut off past depth 7 here; the limit in Unity's serializer is 10 levels.
            if (depth > 7) return;
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                Type t = f.FieldType;
                if (f.GetValue(obj) != null || typeof(Object).IsAssignableFrom(t) || t.IsValueType) continue;
                if (t == typeof(string)) f.SetValue(obj, "");
                else if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                else
                {
                    object value = Activator.CreateInstance(t);
                    if (!t.IsGenericType && t.Assembly != typeof(Object).Assembly) InitSerializedFields(value, depth + 1);
                    f.SetValue(obj, value);
                }
            }
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in ClonedFields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return v;
                case Array a:
                    Array arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object item in l) nl.Add(CopyValue(item, map));
                    return nl;
            }
            Type type = v.GetType();
            if (type.IsValueType || !IsSerializableElement(type)) return v;
            if (type.Assembly == typeof(Object).Assembly)
            {
                // Listeners added at run time are not serialized, so a cloned event starts empty.
                for (Type t = type; t != null; t = t.BaseType) if (t.Name == "UnityEventBase") return Activator.CreateInstance(type);
                return v;
            }
            object copy = Activator.CreateInstance(type);
            CopyFields(v, copy, map);
            return copy;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    /// <summary>
    /// Only one type per attribute; Unity's RequireComponent also has constructors for two and
    /// three types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public abstract class PropertyAttribute : Attribute { }

    /// <summary>
    /// Drops its text; Unity's HeaderAttribute keeps it in a public header field.
    /// </summary>
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }

    /// <summary>
    /// Drops min and max; Unity's RangeAttribute keeps them as public fields.
    /// </summary>
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }

    /// <summary>
    /// Unity's TextAreaAttribute also takes minLines and maxLines; this one has no arguments.
    /// </summary>
    public sealed class TextAreaAttribute : PropertyAttribute { }

    /// <summary>
    /// Unity's ColorUsageAttribute keeps showAlpha and hdr as fields; this one drops them.
    /// </summary>
    public sealed class ColorUsageAttribute : PropertyAttribute { public ColorUsageAttribute(bool showAlpha, bool hdr) { } }

    /// <summary>
    /// Unity's ContextMenu keeps the item name in menuItem; this one drops it.
    /// </summary>
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}
