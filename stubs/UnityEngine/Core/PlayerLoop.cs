// Stand-in for the engine's player loop: scene roots, the lifecycle messages, frames and fixed steps,
// coroutines and the end-of-frame destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class PlayerLoop
    {
        public enum Phase { Update, FixedUpdate, EndOfFrame }

        internal static readonly List<GameObject> Roots = new List<GameObject>();
        /// <summary>The objects at the top of the scene, in order.</summary>
        public static GameObject[] SceneRoots { get { return Roots.ToArray(); } }
        internal static readonly List<Transform> RootTransforms = new List<Transform>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static readonly List<Tuple<Object, float>> pendingDestroy = new List<Tuple<Object, float>>();
        static readonly Dictionary<string, Dictionary<Type, MethodInfo>> messages = new Dictionary<string, Dictionary<Type, MethodInfo>>();

        /// <summary>Set when Application.Quit went through; the console stops then.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Clears the scene and the clock, for a new scene in the same process (tests).</summary>
        public static void Reset()
        {
            foreach (var r in Roots.ToArray()) DestroyNow(r);
            Roots.Clear();
            RootTransforms.Clear();
            behaviours.Clear();
            awoken.Clear();
            started.Clear();
            pendingDestroy.Clear();
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            Application.ResetEvents();
            MinimumWindowSize.Reset(); Screen.SetResolution(1280, 720, false); QualitySettings.vSyncCount = 1;
        }

        internal static void AddRoot(GameObject go)
        {
            if (!Roots.Contains(go)) { Roots.Add(go); RootTransforms.Add(go.transform); }
        }
        internal static void RemoveRoot(GameObject go) { Roots.Remove(go); RootTransforms.Remove(go.transform); }
        internal static void ReplaceRootTransform(Transform old, Transform now)
        {
            int i = RootTransforms.IndexOf(old);
            if (i >= 0) RootTransforms[i] = now;
        }
        internal static void SyncRoots() { Roots.Clear(); Roots.AddRange(RootTransforms.Select(t => t.gameObject)); }

        internal static MethodInfo Message(Type type, string name)
        {
            if (!messages.TryGetValue(name, out var cache)) messages[name] = cache = new Dictionary<Type, MethodInfo>();
            if (cache.TryGetValue(type, out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            return cache[type] = m;
        }

        internal static void Send(MonoBehaviour b, string name)
        {
            var m = Message(b.GetType(), name);
            if (m == null) return;
            try
            {
                var result = m.Invoke(b, null);
                if (result is IEnumerator e) b.StartCoroutine(e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
        }

        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();

        /// <summary>
        /// Only the DefaultExecutionOrder attribute sets the order here, with 0 when it is absent.
        /// Unity also takes script order from the project's execution-order settings, which this
        /// stub never reads.
        /// </summary>
        static int Order(MonoBehaviour b)
        {
            if (orders.TryGetValue(b.GetType(), out int order)) return order;
            var a = (DefaultExecutionOrder)Attribute.GetCustomAttribute(b.GetType(), typeof(DefaultExecutionOrder));
            return orders[b.GetType()] = a == null ? 0 : a.order;
        }

        /// <summary>Awake (and OnEnable) of a component added to an active object.</summary>
        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour b) || awoken.Contains(b)) return;
            awoken.Add(b);
            int order = Order(b);
            int i = behaviours.Count;
            while (i > 0 && Order(behaviours[i - 1]) > order) i--;
            behaviours.Insert(i, b);
            Send(b, "Awake");
            if (b.enabledValue && b.gameObject.activeInHierarchy && !b.destroyed) Send(b, "OnEnable");
        }

        /// <summary>Awake/OnEnable for every behaviour of a hierarchy that is now active.</summary>
        internal static void Activate(GameObject go, bool enable)
        {
            if (!go.activeInHierarchy) return;
            foreach (var t in go.transform.InChildren(false).OfType<Transform>().ToArray())
            {
                foreach (var c in t.gameObject.components.ToArray())
                {
                    if (!(c is MonoBehaviour b) || c.destroyed || !t.gameObject.activeInHierarchy) continue;
                    if (!awoken.Contains(b)) Awaken(b);
                    else if (b.enabledValue) Send(b, "OnEnable");
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in AllComponents(go.transform))
            {
                if (!(c is MonoBehaviour b) || !awoken.Contains(b)) continue;
                foreach (var co in b.coroutines) co.done = true;
                if (b.enabledValue) Send(b, "OnDisable");
            }
        }

        static IEnumerable<Component> AllComponents(Transform t)
        {
            foreach (var c in t.gameObject.components.ToArray()) yield return c;
            foreach (var child in t.children.ToArray())
                foreach (var c in AllComponents(child)) yield return c;
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b.gameObject == null || !b.gameObject.activeInHierarchy) return;
            if (!awoken.Contains(mb)) { Awaken(mb); return; }
            Send(mb, b.enabledValue ? "OnEnable" : "OnDisable");
        }

        internal static void ScheduleDestroy(Object obj, float t) { pendingDestroy.Add(Tuple.Create(obj, Time.time + t)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                foreach (var c in AllComponents(go.transform).ToArray()) DestroyComponent(c, false);
                foreach (var t in go.transform.InChildren(true).OfType<Transform>().ToArray()) t.gameObject.destroyed = true;
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                else RemoveRoot(go);
                go.destroyed = true;
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                DestroyComponent(c, true);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool disable)
        {
            if (c is MonoBehaviour b && awoken.Contains(b))
            {
                foreach (var co in b.coroutines) co.done = true;
                if (disable && b.enabledValue && b.gameObject.activeInHierarchy) Send(b, "OnDisable");
                Send(b, "OnDestroy");
                behaviours.Remove(b);
            }
            c.destroyed = true;
        }

        static bool Live(MonoBehaviour b) { return !b.destroyed && b.enabledValue && b.gameObject.activeInHierarchy; }

        /// <summary>Runs one frame: Start, fixed steps, Update, coroutines, posted work, LateUpdate, end of frame, destroys.</summary>
        public static void Frame()
        {
            UnitySynchronizationContext.Install();
            if (Time.frameCount == 0) RuntimeInitializer.Run();
            Time.Advance();
            Input.BeginFrame();
            foreach (var b in behaviours.ToArray())
            {
                if (!Live(b) || started.Contains(b)) continue;
                started.Add(b);
                Send(b, "Start");
            }
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-6f)
            {
                Time.StepFixed();
                Time.inFixed = true;
                foreach (var b in behaviours.ToArray()) if (Live(b) && started.Contains(b)) Send(b, "FixedUpdate");
                Time.inFixed = false;
                StepCoroutines(Phase.FixedUpdate);
            }
            foreach (var b in behaviours.ToArray()) if (Live(b) && started.Contains(b)) Send(b, "Update");
            foreach (var b in behaviours.ToArray()) if (!b.destroyed && b.gameObject.activeInHierarchy) b.RunInvokes();
            StepCoroutines(Phase.Update);
            UnitySynchronizationContext.Run();
            foreach (var b in behaviours.ToArray()) if (Live(b) && started.Contains(b)) Send(b, "LateUpdate");
            Camera.RenderFrame();
            Profiling.Profiler.EndFrame();
            StepCoroutines(Phase.EndOfFrame);
            // Timed destroys that are due run here, after camera rendering and end-of-frame
            // coroutines. Unity destroys objects after the Update loop and before rendering, so
            // scripts here can see an object in the frame in which Unity would already have
            // removed it.
            foreach (var d in pendingDestroy.ToArray())
            {
                if (d.Item2 > Time.time) continue;
                pendingDestroy.Remove(d);
                DestroyNow(d.Item1);
            }
            Input.EndFrame();
        }

        static void StepCoroutines(Phase phase)
        {
            foreach (var b in behaviours.ToArray())
            {
                foreach (var co in b.coroutines.ToArray()) co.Step(phase, false);
                b.coroutines.RemoveAll(c => c.done);
            }
        }

        internal static void SendToAll(string message)
        {
            foreach (var b in behaviours.ToArray()) if (!b.destroyed) Send(b, message);
        }
    }
}
