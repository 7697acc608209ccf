// Stand-in for the screen, mouse, keyboard and system dialogs: console commands run between frames.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class PlayerConsole
    {
        /// <summary>
        /// Unlike a system dialog, which takes an answer only once it is open, Ask takes whatever
        /// line is queued next, so a command fed before the prompt appears becomes the answer.
        /// </summary>
        static readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        static int waitFrames;

        public static TextWriter Out { get; set; } = Console.Out;
        /// <summary>The window title that the user32 stand-in keeps, shown at the top of tree.</summary>
        public static Func<string> WindowTitle { get; set; }

        static void Print(string text) { Out.WriteLine(text); Out.Flush(); }

        /// <summary>Queues a line as if typed (tests feed commands and dialog answers this way).</summary>
        public static void Feed(string line) { lines.Add(line); }

        /// <summary>Prints a dialog prompt and takes the next input line as the answer.</summary>
        public static string Ask(string prompt)
        {
            Print(prompt);
            return lines.Take();
        }

        /// <summary>Runs frames at the target frame rate until Application.Quit, reading commands from input.</summary>
        public static void Run(TextReader input)
        {
            var reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Add(line);
            }) { IsBackground = true };
            reader.Start();
            var clock = System.Diagnostics.Stopwatch.StartNew();
            double next = 0;
            bool first = true;
            while (!PlayerLoop.QuitRequested)
            {
                // Typed lines run from the first frame on, once the scene has started.
                if (!first) RunPendingLines();
                first = false;
                if (PlayerLoop.QuitRequested) break;
                PlayerLoop.Frame();
                next += Time.FrameLength;
                double sleep = next - clock.Elapsed.TotalSeconds;
                if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
                else if (sleep < -1) next = clock.Elapsed.TotalSeconds;
            }
        }

        /// <summary>Runs the queued lines, up to a wait; called between frames.</summary>
        public static void RunPendingLines()
        {
            if (waitFrames > 0) { waitFrames--; return; }
            while (waitFrames == 0 && !PlayerLoop.QuitRequested && lines.TryTake(out var line)) Execute(line);
        }

        static readonly string[] Commands = { "tree", "inspect", "click", "press", "set", "key", "hold", "release", "mouse", "button", "scroll", "wait", "quit" };

        public static void Execute(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                switch (parts[0])
                {
                    case "tree": Tree(arg); break;
                    case "inspect": Inspect(Resolve(arg)); break;
                    case "click": Click(Resolve(arg)); break;
                    case "press": Press(Resolve(arg)); break;
                    case "set":
                        int space = arg.IndexOf(' ');
                        Set(Resolve(space < 0 ? arg : arg.Substring(0, space)), space < 0 ? "" : arg.Substring(space + 1));
                        break;
                    case "key": Input.QueueKey(ParseKey(arg)); break;
                    case "hold": Input.QueueHold(ParseKey(arg)); break;
                    case "release": Input.QueueRelease(ParseKey(arg)); break;
                    case "mouse":
                        var xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        Input.SetMousePosition(new Vector3(Num(xy[0]), Num(xy[1]), 0));
                        break;
                    case "button":
                        var nb = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        Input.QueueMouseButton(int.Parse(nb[0]), nb[1] == "down");
                        break;
                    case "scroll": Input.QueueScroll(Num(arg)); break;
                    case "wait": waitFrames = Math.Max(0, int.Parse(arg)); break;
                    case "quit": Application.Quit(); break;
                    default: Print("unknown command " + parts[0] + "; commands: " + string.Join(", ", Commands)); break;
                }
            }
            catch (ConsoleError e) { Print(e.Message); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException) { Print("usage error: " + line); }
        }

        class ConsoleError : Exception { public ConsoleError(string m) : base(m) { } }

        static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        static KeyCode ParseKey(string name)
        {
            if (Enum.TryParse(name, true, out KeyCode k)) return k;
            throw new ConsoleError("no key " + name);
        }

        /// <summary>The object at a slash path from its root, inactive ones included.</summary>
        public static GameObject Find(string path)
        {
            var names = path.Trim('/').Split(new[] { '/' }, 2);
            foreach (var root in PlayerLoop.SceneRoots)
            {
                if (root.name != names[0]) continue;
                if (names.Length == 1) return root;
                var t = root.transform.Find(names[1]);
                if (t != null) return t.gameObject;
            }
            return null;
        }

        static GameObject Resolve(string path)
        {
            var go = Find(path);
            if (go == null) throw new ConsoleError("no object " + path);
            return go;
        }

        static void Tree(string path)
        {
            var sb = new StringBuilder();
            if (path == "")
            {
                var title = WindowTitle?.Invoke();
                sb.AppendLine("window: " + Screen.width + "x" + Screen.height + (string.IsNullOrEmpty(title) ? "" : " " + title));
                foreach (var root in PlayerLoop.SceneRoots) TreeLine(sb, root.transform, 0);
            }
            else TreeLine(sb, Resolve(path).transform, 0);
            Out.Write(sb.ToString());
            Out.Flush();
        }

        static void TreeLine(StringBuilder sb, Transform t, int depth)
        {
            var go = t.gameObject;
            sb.Append(' ', depth * 2).Append(go.name);
            if (!go.activeSelf) sb.Append(" (inactive)");
            var state = State(go);
            if (state != "") sb.Append("  ").Append(state);
            sb.AppendLine();
            foreach (Transform child in t) TreeLine(sb, child, depth + 1);
        }

        static string Q(string s) { return "\"" + (s ?? "").Replace("\n", "\\n") + "\""; }

        /// <summary>A UI control's state as tree shows it.</summary>
        public static string State(GameObject go)
        {
            var parts = new List<string>();
            foreach (var c in go.GetComponents<Component>())
            {
                switch (c)
                {
                    case Toggle tg: parts.Add("[Toggle " + (tg.isOn ? "on" : "off") + "]"); break;
                    case Slider s: parts.Add("[Slider " + s.value.ToString(CultureInfo.InvariantCulture) + " (" + s.minValue.ToString(CultureInfo.InvariantCulture) + ".." + s.maxValue.ToString(CultureInfo.InvariantCulture) + ")]"); break;
                    case Dropdown d: parts.Add("[Dropdown " + d.value + " of {" + string.Join("|", d.options.Select(o => o.text)) + "}]"); break;
                    case InputField i: parts.Add("[Input " + Q(i.text) + "]"); break;
                    case Button _: parts.Add("[Button]"); break;
                    case Text tx: parts.Add("[Text " + Q(tx.text) + "]"); break;
                    case TMPro.TMP_Text tm: parts.Add("[Text " + Q(tm.text) + "]"); break;
                }
                if (c is Selectable sel && !sel.interactable) parts.Add("(not interactable)");
            }
            return string.Join(" ", parts);
        }

        static readonly HashSet<Type> baseTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(UIBehaviour) };

        static void Inspect(GameObject go)
        {
            var sb = new StringBuilder();
            sb.AppendLine(go.transform.Path + (go.activeSelf ? "" : " (inactive)") + (go.activeInHierarchy ? "" : " not active in hierarchy"));
            var t = go.transform;
            sb.AppendLine("  position " + t.position + " rotation " + t.rotation.eulerAngles + " scale " + t.localScale);
            sb.AppendLine("  localPosition " + t.localPosition + " localRotation " + t.localRotation.eulerAngles);
            foreach (var c in go.GetComponents<Component>())
            {
                sb.Append(c.GetType().Name);
                if (c is Behaviour b && !b.enabled) sb.Append(" (disabled)");
                sb.AppendLine();
                if (c is Transform && !(c is RectTransform)) continue;
                // Unity's Inspector lists serialized fields, private ones marked SerializeField
                // included, and not properties. This instead lists public instance fields and
                // readable, non-indexed public properties, declared on types below the engine base
                // types. It runs each getter, and Show lists at most 20 items of a collection.
                for (var type = c.GetType(); type != null && !baseTypes.Contains(type); type = type.BaseType)
                {
                    foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                        sb.AppendLine("  " + f.Name + " = " + Show(SafeGet(() => f.GetValue(c))));
                    foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                        if (p.CanRead && p.GetIndexParameters().Length == 0)
                            sb.AppendLine("  " + p.Name + " = " + Show(SafeGet(() => p.GetValue(c))));
                }
            }
            Out.Write(sb.ToString());
            Out.Flush();
        }

        static object SafeGet(Func<object> get)
        {
            try { return get(); } catch (Exception e) { return "<" + (e.InnerException ?? e).GetType().Name + ">"; }
        }

        static string Show(object v)
        {
            switch (v)
            {
                case null: return "null";
                case string s: return Q(s);
                case float f: return f.ToString(CultureInfo.InvariantCulture);
                case Object o: return o ? o.name + " (" + o.GetType().Name + ")" : "null";
                case System.Collections.IEnumerable e when !(v is string):
                    var items = e.Cast<object>().Take(20).Select(Show).ToList();
                    return "[" + string.Join(", ", items) + "]";
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>A left click: pointer enter, down, up, click, on the object or its nearest parent that handles each.</summary>
        public static void Click(GameObject go)
        {
            if (!go.activeInHierarchy) { Print("not active: " + go.name); return; }
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = Input.mousePosition, pressPosition = Input.mousePosition, clickCount = 1, clickTime = Time.unscaledTime, pointerEnter = go, pointerPress = go, rawPointerPress = go, eligibleForClick = true };
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerEnterHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>A user's edit of a control: Toggle on/off, Slider number, Dropdown index, InputField text then end of edit.</summary>
        public static void Set(GameObject go, string value)
        {
            var sel = go.GetComponent<Selectable>();
            if (sel == null) throw new ConsoleError("not a control: " + go.name);
            if (!go.activeInHierarchy || !sel.IsInteractable()) throw new ConsoleError("not interactable: " + go.name);
            switch (sel)
            {
                case Toggle t:
                    if (value != "on" && value != "off") throw new ConsoleError("a toggle takes on or off");
                    t.isOn = value == "on";
                    break;
                case Slider s: s.value = Num(value); break;
                case Dropdown d: d.value = int.Parse(value); break;
                case InputField i:
                    i.text = value;
                    i.onEndEdit.Invoke(i.text);
                    break;
                default: throw new ConsoleError("cannot set " + sel.GetType().Name);
            }
        }
    }
}
