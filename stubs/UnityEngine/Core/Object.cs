// Stand-in for the engine's object model: Object, with destroy-aware equality, Destroy and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public partial class Object
    {
        static int nextId;
        readonly int instanceId = ++nextId;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return instanceId; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            return other is Object o && this == o;
        }
        public override int GetHashCode() { return instanceId; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) PlayerLoop.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// The allowDestroyingAssets argument is ignored, so any object not yet destroyed is
        /// destroyed, while Unity refuses to destroy an asset unless that argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (!IsNull(obj)) PlayerLoop.DestroyNow(obj); }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            foreach (var root in PlayerLoop.Roots)
            {
                if (!root.activeSelf) continue;
                if (type == typeof(GameObject) || type.IsSubclassOf(typeof(GameObject)))
                    result.AddRange(root.GetComponentsInChildren<Transform>().Select(t => t.gameObject));
                else
                    result.AddRange(root.GetComponentsInChildren(type).Where(c => !(c is Behaviour b) || b.enabled));
            }
            return result.ToArray();
        }

        // Instantiate: a deep copy of a game object hierarchy; references that point inside the copied
        // hierarchy are pointed at the copies.
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)CloneObject(original, parent, worldPositionStays, null);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)CloneObject(original, null, false, Tuple.Create(position, rotation));
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var copy = (T)CloneObject(original, parent, false, null);
            var t = copy is Component c ? c.transform : ((GameObject)(Object)copy).transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }
        public static Object Instantiate(Object original) { return CloneObject(original, null, false, null); }

        static Object CloneObject(Object original, Transform parent, bool worldPositionStays, Tuple<Vector3, Quaternion> pose)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);
            var map = new Dictionary<Object, Object>();
            var copy = CopyHierarchy(source, map);
            foreach (var pair in map)
                if (pair.Key is Component from)
                    CopyFields(from, (Component)pair.Value, map);
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
            else PlayerLoop.AddRoot(copy);
            if (pose != null)
            {
                copy.transform.position = pose.Item1;
                copy.transform.rotation = pose.Item2;
            }
            PlayerLoop.Activate(copy, false);
            return original is GameObject ? copy : map[original];
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, true);
            go.activeSelfValue = source.activeSelf;
            go.layer = source.layer;
            go.tag = source.tag;
            map[source] = go;
            foreach (var c in source.components)
            {
                Component nc;
                if (c is Transform)
                {
                    nc = c is RectTransform && !(go.transform is RectTransform) ? go.ReplaceTransform(new RectTransform()) : go.transform;
                }
                else
                {
                    nc = (Component)Activator.CreateInstance(c.GetType(), true);
                    go.Attach(nc);
                }
                map[c] = nc;
            }
            foreach (Transform child in source.transform)
            {
                var cc = CopyHierarchy(child.gameObject, map);
                cc.transform.SetParentRaw(go.transform);
            }
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> copyFields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] FieldsToCopy(Type type)
        {
            lock (copyFields)
            {
                if (copyFields.TryGetValue(type, out var fields)) return fields;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                {
                    bool engine = t.Assembly == typeof(Object).Assembly;
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly) continue;
                        if (engine || f.IsPublic || f.IsDefined(typeof(SerializeField))) list.Add(f);
                    }
                }
                return copyFields[type] = list.ToArray();
            }
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            to.hideFlags = from.hideFlags;
            if (from is Behaviour fb) ((Behaviour)to).enabledValue = fb.enabledValue;
            foreach (var f in FieldsToCopy(from.GetType()))
            {
                if (from is Transform && (f.Name == "children" || f.Name == "parentTransform")) continue;
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        internal static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Events.UnityEventBase e: return e.CloneFor(map);
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                    return na;
                case IList l when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in l) nl.Add(CopyValue(item, map));
                    return nl;
                case Delegate d when d.Target is Object target && map.TryGetValue(target, out var nt):
                    return Delegate.CreateDelegate(d.GetType(), nt, d.Method);
                // Any value that is not a Unity object, an event, an array, a List or a rebound
                // delegate is passed by reference. A [Serializable] class field or a dictionary
                // field therefore ends up shared between the original and the copy. Unity instead
                // copies serializable classes by value and leaves fields it cannot serialize as
                // the constructor set them.
                default: return value;
            }
        }
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        /// <summary>
        /// This only constructs the instance, while Unity's CreateInstance also calls Awake and
        /// OnEnable on it.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
    }
}
