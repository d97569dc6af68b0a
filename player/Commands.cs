// The start's typed commands, one a line:
//   click [BUTTON] NAME|X Y    the pointer moves onto the object NAME or to the screen point X Y (pixels of the 1920x1080
//                              screen from its bottom left; what the UI's raycast hits there gets it, the scene's pointer
//                              receiver where no window is), a frame runs, BUTTON (left, right or middle; left when not
//                              given) goes down, a frame runs, it comes up
//   drag [BUTTON] NAME|X Y DX DY [FRAMES]  as click, but between down and up the pointer moves by DX DY in FRAMES even
//                              steps (1 when not given), a frame each; it is released over what lies under it then
//   scroll NAME|X Y AMOUNT     the pointer moves onto NAME or to X Y, a frame runs, the mouse wheel turns by AMOUNT
//   type NAME TEXT      type TEXT into the input field on NAME (else in its children), then end the edit (a trailing
//                       \n submits)
//   choose NAME INDEX   pick entry INDEX of the dropdown on NAME (a toggle: INDEX 1 on, 0 off; a slider: the value)
//   key KEY             press and release a key (Unity's names: a, return, escape, left shift, F1, Delete...);
//                       ctrl+z holds the first keys while the last goes down
//   hold KEY[+KEY]      the keys go down and stay held (around other commands: hold ctrl, click ..., release ctrl)
//   release KEY[+KEY]   the held keys come up
//   answer [PATH ...]   the next file dialog (open, folder or save) returns these paths; with none it is cancelled
//   tree                print the active objects with their texts and values (a light: its pitch and heading)
//   frames N            run N frames
//   quit                leave
// NAME is an object's name or the end of its path (A/B/C), quoted when it has spaces ("Add Image Target"); NAME#N is
// the Nth of the objects so named, in the order tree prints them (ListItem(Clone)#2). A PATH with spaces is quoted.
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public class Commands
    {
        readonly TextWriter m_Out;
        public Commands(TextWriter output) { m_Out = output; }

        /// <summary>Runs one command line; false on quit.</summary>
        public bool Run(string line)
        {
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return true;
            string rest = parts.Length > 1 ? parts[1] : "";
            try
            {
                switch (parts[0].ToLowerInvariant())
                {
                    case "quit": case "exit": return false;
                    case "frames": HeadlessPlayer.Frames(int.Parse(rest, CultureInfo.InvariantCulture)); break;
                    case "tree": m_Out.Write(Tree()); break;
                    case "key": foreach (var k in rest.Split('+')) Input.TapKey(Input.KeyFromName(k)); break;
                    case "hold": foreach (var k in rest.Split('+')) Input.PressKey(Input.KeyFromName(k)); break;
                    case "release": foreach (var k in rest.Split('+')) Input.ReleaseKey(Input.KeyFromName(k)); break;
                    case "click": Pointer(rest, false); break;
                    case "drag": Pointer(rest, true); break;
                    case "scroll": Scroll(rest); break;
                    case "answer": UnityFileBrowser.FileBrowser.QueueAnswer(Words(rest).ToArray()); break;
                    case "type": { var (name, text) = Split(rest); Type(Find(name), text.Replace("\\n", "\n")); break; }
                    case "choose": { var (name, value) = Split(rest); Choose(Find(name), value); break; }
                    default: m_Out.WriteLine($"? {parts[0]}: click [BUTTON] NAME|X Y | drag [BUTTON] NAME|X Y DX DY [FRAMES] | scroll NAME|X Y AMOUNT | type NAME TEXT | choose NAME INDEX | key KEY | hold KEY | release KEY | answer [PATH ...] | tree | frames N | quit"); break;
                }
            }
            catch (Exception e) { m_Out.WriteLine("! " + e.Message); }
            return true;
        }

        static (string, string) Split(string s)
        {
            // a name with spaces may be quoted: type "User name" someone
            if (s.StartsWith("\"")) { int end = s.IndexOf('"', 1); if (end > 0) return (s.Substring(1, end - 1), s.Substring(end + 1).TrimStart()); }
            int i = s.IndexOf(' ');
            return i < 0 ? (s, "") : (s.Substring(0, i), s.Substring(i + 1));
        }

        /// <summary>The words of a line; a quoted word may hold spaces.</summary>
        static List<string> Words(string s) => Regex.Matches(s, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();

        static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        static bool IsPoint(List<string> words) => words.Count > 1 && float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _);

        /// <summary>click or drag: [BUTTON] NAME|X Y, then for a drag DX DY [FRAMES]. The pointer moves there and rests a frame,
        /// the button goes down and stays a frame (during a drag the pointer moves a step a frame), then comes up.</summary>
        static void Pointer(string line, bool drag)
        {
            var words = Words(line);
            var button = EventSystem.InputButton.Left;
            if (words.Count > 1 && words[0] is "left" or "right" or "middle") { button = Enum.Parse<EventSystem.InputButton>(words[0], true); words.RemoveAt(0); }
            // a click's NAME may hold spaces unquoted
            var (target, at, rest) = drag || IsPoint(words) ? Target(words) : (Find(string.Join(" ", words)), null, new List<string>());
            var delta = drag ? new Vector2(Number(rest[0]), Number(rest[1])) : Vector2.zero;
            int steps = drag && rest.Count > 2 ? int.Parse(rest[2], CultureInfo.InvariantCulture) : 1, id = PointerInputModule.kMouseLeftId - (int)button;
            var events = EventSystem.Ensure();
            var p = events.Hover(target, id, at);
            HeadlessPlayer.Frame();
            events.Press(target, button, id, at);
            HeadlessPlayer.Frame();
            for (int i = 0; drag && i < steps; i++) { events.DragBy(delta / steps, id); HeadlessPlayer.Frame(); }
            events.Release(at == null && !drag ? target : events.ObjectAt(p.position), id);
        }

        static void Scroll(string line)
        {
            var (target, at, rest) = Target(Words(line));
            var events = EventSystem.Ensure();
            events.Hover(target, PointerInputModule.kMouseLeftId, at);
            HeadlessPlayer.Frame();
            events.Scroll(target, new Vector2(0, Number(rest[0])), at);
        }

        /// <summary>NAME or X Y at the front of the words: the object (at a point, what the UI's raycast hits there), the point
        /// (none for a NAME: the object's middle) and the words after.</summary>
        static (GameObject, Vector2?, List<string>) Target(List<string> words)
        {
            if (IsPoint(words))
            {
                var at = new Vector2(Number(words[0]), Number(words[1]));
                return (EventSystem.Ensure().ObjectAt(at), at, words.Skip(2).ToList());
            }
            return (Find(words[0]), null, words.Skip(1).ToList());
        }

        /// <summary>The object called NAME, or whose path ends with NAME (A/B/C); active ones first, each in the order tree prints
        /// them. NAME#N: the Nth of them.</summary>
        public static GameObject Find(string name)
        {
            var nth = Regex.Match(name, "^(.+)#([0-9]+)$");
            int n = nth.Success ? int.Parse(nth.Groups[2].Value, CultureInfo.InvariantCulture) : 1;
            if (nth.Success) name = nth.Groups[1].Value;
            var all = UnityEngine.Object.FindObjectsOfType<Transform>(true).Select(t => t.gameObject).ToList();
            string Path(GameObject g) => g.transform.parent == null ? g.name : Path(g.transform.parent.gameObject) + "/" + g.name;
            var order = TreeOrder().Select((g, i) => (g, i)).ToDictionary(x => x.g, x => x.i);
            var hits = all.Where(g => g.name == name || Path(g).EndsWith("/" + name) || Path(g) == name)
                .OrderByDescending(g => g.activeInHierarchy).ThenBy(g => order.TryGetValue(g, out var i) ? i : int.MaxValue).ToList();
            if (hits.Count < n || n < 1) throw new ArgumentException(hits.Count == 0 ? $"no object named '{name}'" : $"{hits.Count} objects named '{name}'");
            return hits[n - 1];
        }

        /// <summary>The objects of the loaded scenes, then of the kept ones, in the order tree prints them.</summary>
        static IEnumerable<GameObject> TreeOrder() =>
            Enumerable.Range(0, UnityEngine.SceneManagement.SceneManager.sceneCount).Select(UnityEngine.SceneManagement.SceneManager.GetSceneAt)
                .Append(UnityEngine.SceneManagement.SceneManager.DontDestroyOnLoadScene)
                .SelectMany(s => s.GetRootGameObjects()).SelectMany(root => root.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject);

        static void Type(GameObject go, string text)
        {
            bool submit = text.EndsWith("\n");
            text = text.TrimEnd('\n');
            // the field on the object itself, else in its children, else above it; its text replaced, as by selecting it all
            // and typing, unless it is read-only
            var found = (Component)go.GetComponent<TMP_InputField>() ?? go.GetComponent<InputField>() ?? (Component)go.GetComponentInChildren<TMP_InputField>()
                ?? go.GetComponentInChildren<InputField>() ?? (Component)go.GetComponentInParent<TMP_InputField>() ?? go.GetComponentInParent<InputField>();
            if (found is TMP_InputField tmp) { if (!tmp.readOnly) tmp.text = ""; tmp.SimulateTyping(text, submit); return; }
            if (found is InputField field) { if (!field.readOnly) field.text = ""; field.SimulateTyping(text, submit); return; }
            throw new ArgumentException($"'{go.name}' has no input field");
        }

        static void Choose(GameObject go, string value)
        {
            var tmp = go.GetComponentInChildren<TMP_Dropdown>();
            if (tmp != null) { tmp.value = int.Parse(value, CultureInfo.InvariantCulture); return; }
            var dropdown = go.GetComponentInChildren<Dropdown>();
            if (dropdown != null) { dropdown.value = int.Parse(value, CultureInfo.InvariantCulture); return; }
            var toggle = go.GetComponentInChildren<Toggle>();
            if (toggle != null) { toggle.isOn = value.Trim() != "0"; return; }
            var slider = go.GetComponentInChildren<Slider>();
            if (slider != null) { slider.value = float.Parse(value, CultureInfo.InvariantCulture); return; }
            throw new ArgumentException($"'{go.name}' has nothing to choose from");
        }

        /// <summary>The active objects of the loaded scenes, indented by depth, with what their UI shows.</summary>
        public static string Tree()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
            {
                var scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
                sb.AppendLine($"[{scene.name}]");
                foreach (var root in scene.GetRootGameObjects()) Append(sb, root.transform, 1);
            }
            var kept = UnityEngine.SceneManagement.SceneManager.DontDestroyOnLoadScene;
            sb.AppendLine($"[{kept.name}]");
            foreach (var root in kept.GetRootGameObjects()) Append(sb, root.transform, 1);
            return sb.ToString();
        }

        static void Append(StringBuilder sb, Transform t, int depth)
        {
            if (!t.gameObject.activeInHierarchy) return;
            sb.Append(' ', depth * 2).Append(t.name).Append(Describe(t.gameObject)).AppendLine();
            foreach (Transform child in t) Append(sb, child, depth + 1);
        }

        static string Describe(GameObject go)
        {
            var d = new StringBuilder();
            foreach (var c in go.GetComponents<Component>())
                switch (c)
                {
                    case TMP_InputField f: d.Append($" [input \"{f.text}\"{(f.IsInteractable() ? "" : " disabled")}]"); break;
                    case InputField f: d.Append($" [input \"{f.text}\"{(f.IsInteractable() ? "" : " disabled")}]"); break;
                    case TMP_Dropdown dd: d.Append($" [dropdown {dd.value}: {string.Join(" | ", dd.options.Select(o => o.text))}]"); break;
                    case Dropdown dd: d.Append($" [dropdown {dd.value}: {string.Join(" | ", dd.options.Select(o => o.text))}]"); break;
                    case Toggle tg: d.Append($" [toggle {(tg.isOn ? "on" : "off")}]"); break;
                    case Slider s: d.Append($" [slider {s.value.ToString(CultureInfo.InvariantCulture)}]"); break;
                    case Button b: d.Append(b.IsInteractable() ? " [button]" : " [button disabled]"); break;
                    case Light l: d.Append(FormattableString.Invariant($" [light {l.transform.eulerAngles.x:F1} {l.transform.eulerAngles.y:F1}]")); break;
                    case TMP_Text tx when tx.text.Length > 0: d.Append($" \"{tx.GetParsedText()}\""); break;
                    case Text tx when tx.text.Length > 0: d.Append($" \"{tx.text}\""); break;
                }
            return d.ToString();
        }
    }
}
