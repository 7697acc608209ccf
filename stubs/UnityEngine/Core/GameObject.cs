// Stand-in for the engine's GameObject: a named object holding components, active or not, in a hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        Transform transformValue;

        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public Transform transform { get { return transformValue; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (var t = transformValue; t != null; t = t.parentTransform)
                    if (!t.gameObject.activeSelfValue) return false;
                return true;
            }
        }
        /// <summary>
        /// Always null in this stub, and typed as a GameObject, while Unity returns a Scene value
        /// for the scene the object is in.
        /// </summary>
        public GameObject scene { get { return null; } }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            PlayerLoop.AddRoot(this);
            foreach (var type in components) AddComponent(type);
        }
        internal GameObject(string name, bool internalCreate)
        {
            this.name = name;
            transformValue = new Transform();
            Attach(transformValue);
        }

        internal void Attach(Component c)
        {
            c.gameObjectValue = this;
            components.Add(c);
        }

        internal Transform ReplaceTransform(RectTransform rt)
        {
            var old = transformValue;
            rt.CopyPoseFrom(old);
            components[components.IndexOf(old)] = rt;
            rt.gameObjectValue = this;
            transformValue = rt;
            old.destroyed = true;
            return rt;
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool before = activeInHierarchy;
            activeSelfValue = value;
            bool after = activeInHierarchy;
            if (!before && after) PlayerLoop.Activate(this, true);
            else if (before && !after) PlayerLoop.Deactivate(this);
        }

        /// <summary>
        /// A tag that was never defined just compares unequal here, while Unity logs an error for
        /// an undefined tag.
        /// </summary>
        public bool CompareTag(string t) { return tag == t; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transformValue;
            if (type == typeof(RectTransform)) return transformValue as RectTransform ?? ReplaceTransform(new RectTransform());
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (activeInHierarchy) PlayerLoop.Awaken(c);
            return c;
        }

        public T GetComponent<T>() { return transformValue.GetComponent<T>(); }
        public Component GetComponent(Type type) { return transformValue.GetComponent(type); }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { return transformValue.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return transformValue.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return transformValue.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return transformValue.GetComponentsInChildren(type, includeInactive); }
        public T GetComponentInParent<T>() { return transformValue.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return transformValue.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var c in components.ToArray())
            {
                var m = c.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                // The options argument is ignored, so a name that no component answers does
                // nothing, while Unity logs an error under RequireReceiver, the default.
                if (m != null) m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value });
            }
        }

        /// <summary>Finds an active object by name or by slash path from its root.</summary>
        public static GameObject Find(string name)
        {
            foreach (var root in PlayerLoop.Roots.ToArray())
            {
                if (!root.activeSelf) continue;
                foreach (var t in root.GetComponentsInChildren<Transform>())
                {
                    if (t.name == name || ("/" + t.Path).EndsWith("/" + name.TrimStart('/')) && name.Contains('/')) return t.gameObject;
                }
            }
            return null;
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
