// The start's typed commands, one a line:
//   click NAME          press and release the pointer on the object NAME (a name or a path A/B/C)
//   type NAME TEXT      type TEXT into the input field on NAME, then end the edit (a trailing \n submits)
//   choose NAME INDEX   pick entry INDEX of the dropdown on NAME (a toggle: INDEX 1 on, 0 off; a slider: the value)
//   key KEY             press and release a key (Unity's names: a, return, escape, left shift, F1, Delete...);
//                       ctrl+z holds the first keys while the last goes down
//   tree                print the active objects with their texts and values
//   frames N            run N frames
//   quit                leave
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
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
                    case "click": EventSystem.Ensure().Click(Find(rest)); break;
                    case "type": { var (name, text) = Split(rest); Type(Find(name), text.Replace("\\n", "\n")); break; }
                    case "choose": { var (name, value) = Split(rest); Choose(Find(name), value); break; }
                    default: m_Out.WriteLine($"? {parts[0]}: click NAME | type NAME TEXT | choose NAME INDEX | key KEY | tree | frames N | quit"); break;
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

        /// <summary>The active object called NAME, or whose path ends with NAME (A/B/C); active ones first.</summary>
        public static GameObject Find(string name)
        {
            var all = UnityEngine.Object.FindObjectsOfType<Transform>(true).Select(t => t.gameObject).ToList();
            string Path(GameObject g) => g.transform.parent == null ? g.name : Path(g.transform.parent.gameObject) + "/" + g.name;
            var hits = all.Where(g => g.name == name || Path(g).EndsWith("/" + name) || Path(g) == name).OrderByDescending(g => g.activeInHierarchy).ToList();
            if (hits.Count == 0) throw new ArgumentException($"no object named '{name}'");
            return hits[0];
        }

        static void Type(GameObject go, string text)
        {
            bool submit = text.EndsWith("\n");
            text = text.TrimEnd('\n');
            var tmp = go.GetComponentInChildren<TMP_InputField>() ?? go.GetComponentInParent<TMP_InputField>();
            if (tmp != null) { tmp.text = ""; tmp.SimulateTyping(text, submit); return; }
            var field = go.GetComponentInChildren<InputField>() ?? go.GetComponentInParent<InputField>();
            if (field != null) { field.text = ""; field.SimulateTyping(text, submit); return; }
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
                    case TMP_InputField f: d.Append($" [input \"{f.text}\"{(f.interactable ? "" : " disabled")}]"); break;
                    case InputField f: d.Append($" [input \"{f.text}\"{(f.interactable ? "" : " disabled")}]"); break;
                    case TMP_Dropdown dd: d.Append($" [dropdown {dd.value}: {string.Join(" | ", dd.options.Select(o => o.text))}]"); break;
                    case Dropdown dd: d.Append($" [dropdown {dd.value}: {string.Join(" | ", dd.options.Select(o => o.text))}]"); break;
                    case Toggle tg: d.Append($" [toggle {(tg.isOn ? "on" : "off")}]"); break;
                    case Slider s: d.Append($" [slider {s.value.ToString(CultureInfo.InvariantCulture)}]"); break;
                    case Button b: d.Append(b.interactable ? " [button]" : " [button disabled]"); break;
                    case TMP_Text tx when tx.text.Length > 0: d.Append($" \"{tx.GetParsedText()}\""); break;
                    case Text tx when tx.text.Length > 0: d.Append($" \"{tx.text}\""); break;
                }
            return d.ToString();
        }
    }
}
