// Stand-in for the engine's Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject gameObjectValue;

        public GameObject gameObject { get { return gameObjectValue; } }
        public Transform transform { get { return gameObjectValue?.transform; } }
        public override string name { get { return gameObjectValue != null ? gameObjectValue.name : base.name; } set { if (gameObjectValue != null) gameObjectValue.name = value; else base.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public bool CompareTag(string t) { return gameObject.CompareTag(t); }

        internal IEnumerable<Component> Own { get { return gameObjectValue.components.Where(c => !c.destroyed); } }

        public T GetComponent<T>() { return Own.OfType<T>().FirstOrDefault(); }
        public Component GetComponent(Type type) { return Own.FirstOrDefault(type.IsInstanceOfType); }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { return Own.OfType<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return Own.Where(type.IsInstanceOfType).ToArray(); }

        internal IEnumerable<Component> InChildren(bool includeInactive)
        {
            var stack = new Stack<Transform>();
            stack.Push(transform);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.Own) yield return c;
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return InChildren(includeInactive).OfType<T>().FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return InChildren(includeInactive).OfType<T>().ToArray(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return InChildren(includeInactive).Where(type.IsInstanceOfType).ToArray(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.Own.OfType<T>());
            return list.ToArray();
        }
        public T GetComponentInParent<T>() { return GetComponentsInParent<T>().FirstOrDefault(); }

        public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }
    }

    public partial class Behaviour : Component
    {
        internal bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                PlayerLoop.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled { get { return enabledValue && gameObject != null && gameObject.activeInHierarchy; } }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        readonly List<Tuple<string, float, float>> invokes = new List<Tuple<string, float, float>>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            // The first step runs at once whatever state the object is in, while Unity refuses to
            // start a coroutine on an inactive game object and logs an error instead.
            co.Step(PlayerLoop.Phase.Update, true);
            return co;
        }
        public Coroutine StartCoroutine(string methodName)
        {
            var m = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            // A name that matches no method leaves m null, so the Invoke call throws a
            // NullReferenceException here, while Unity logs an error that the coroutine could not
            // be started.
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in coroutines) if (c.Root == routine) c.done = true; }
        public void StopAllCoroutines() { foreach (var c in coroutines) c.done = true; }

        public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invokes.Add(Tuple.Create(methodName, Time.time + time, repeatRate));
        }
        public void CancelInvoke() { invokes.Clear(); }
        public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.Item1 == methodName); }

        internal void RunInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (inv.Item2 > Time.time || !invokes.Contains(inv)) continue;
                invokes.Remove(inv);
                if (inv.Item3 > 0) invokes.Add(Tuple.Create(inv.Item1, inv.Item2 + inv.Item3, inv.Item3));
                // An invoke whose name matches no method is dropped without a message, while Unity
                // logs an error that the method could not be called.
                GetType().GetMethod(inv.Item1, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.Invoke(this, null);
            }
        }
    }
}
