// Stand-in for the Unity player: finds objects by path and prints the active hierarchy (the `tree` command).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Esri.ArcGISMapsSDK.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    // PATH is names joined by '/' from a scene root; NAME[n] is the n-th (from 0) active object of that name among
    // its siblings; a leading "//" finds the first active object whose path ends so. Only active objects count.
    public static class Tree
    {
        public static GameObject Find(string path)
        {
            bool anywhere = path.StartsWith("//");
            var steps = path.Trim('/').Split('/').Select(Step.Parse).ToArray();
            if (anywhere)
            {
                return All().FirstOrDefault(go => EndsWith(go, steps));
            }
            GameObject found = null;
            IEnumerable<GameObject> level = Roots();
            foreach (Step step in steps)
            {
                found = level.Where(g => g.name == step.Name).Skip(System.Math.Max(0, step.Index)).FirstOrDefault();
                if (found == null)
                {
                    return null;
                }
                level = Children(found);
            }
            return found;
        }

        public static string Print(string path = null)
        {
            var sb = new StringBuilder();
            if (path == null)
            {
                foreach (GameObject root in Roots())
                {
                    Print(sb, root, 0);
                }
            }
            else
            {
                GameObject go = Find(path) ?? throw new CommandException("no active object at " + path);
                Print(sb, go, 0);
            }
            if (GUIUtility.systemCopyBuffer != "")
            {
                sb.Append("copy buffer: \"").Append(GUIUtility.systemCopyBuffer).Append("\"\n");
            }
            return sb.ToString();
        }

        // Whether an active text or input field in the object or below it, or what tree prints of the object itself (a
        // button's state, a toggle's value, its place), contains text.
        public static bool Shows(GameObject go, string text) =>
            string.Join(", ", Details(go)).Contains(text)
            || go.GetComponentsInChildren<TMP_InputField>().Any(f => (f.text ?? "").Contains(text))
            || go.GetComponentsInChildren<TMP_Text>().Any(t => t.enabled && (t.text ?? "").Contains(text));

        private static void Print(StringBuilder sb, GameObject go, int depth)
        {
            sb.Append(' ', depth * 2).Append(go.name);
            int index = Siblings(go).Where(g => g.name == go.name).ToList().IndexOf(go);
            if (index > 0)
            {
                sb.Append('[').Append(index).Append(']');
            }
            string details = string.Join(", ", Details(go));
            if (details != "")
            {
                sb.Append("  ").Append(details);
            }
            sb.Append('\n');
            foreach (GameObject child in Children(go))
            {
                Print(sb, child, depth + 1);
            }
        }

        private static IEnumerable<string> Details(GameObject go)
        {
            var input = go.GetComponent<TMP_InputField>();
            if (input != null)
            {
                yield return "input " + Quote(input.text);
            }
            var text = go.GetComponent<TMP_Text>();
            if (text != null && text.enabled)
            {
                yield return Quote(text.text);
            }
            var button = go.GetComponent<Button>();
            if (button != null)
            {
                yield return Interactable(button) ? "button" : "button (not interactable)";
            }
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null)
            {
                yield return "toggle " + (toggle.isOn ? "on" : "off");
            }
            var slider = go.GetComponent<Slider>();
            if (slider != null)
            {
                yield return "slider " + Number(slider.value);
            }
            var dropdown = go.GetComponent<TMP_Dropdown>();
            if (dropdown != null)
            {
                string option = dropdown.value < dropdown.options.Count ? " " + Quote(dropdown.options[dropdown.value].text) : "";
                yield return "dropdown " + dropdown.value + option;
            }
            var location = go.GetComponent<ArcGISLocationComponent>();
            if (location != null && location.Position != null)
            {
                var p = location.Position;
                yield return "at lon " + p.X.ToString("F6", CultureInfo.InvariantCulture) + " lat " + p.Y.ToString("F6", CultureInfo.InvariantCulture)
                    + " alt " + p.Z.ToString("F1", CultureInfo.InvariantCulture);
            }
            var line = go.GetComponent<LineRenderer>();
            if (line != null)
            {
                yield return "line " + line.positionCount + " points";
            }
        }

        // Selectable.IsInteractable is internal to the stand-ins: the same rule, read from outside.
        private static bool Interactable(Selectable s)
        {
            // Unlike Unity's Selectable, which stops climbing at a CanvasGroup whose
            // ignoreParentGroups is set, this walk checks the group on every ancestor up to the
            // root, so a non-interactable group above such a group still makes the button read as
            // not interactable here.
            for (Transform t = s.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable)
                {
                    return false;
                }
            }
            return s.interactable;
        }

        private static string Quote(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";

        private static string Number(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);

        private static IEnumerable<GameObject> Roots() => Host.Roots.Where(g => g.activeSelf);

        private static IEnumerable<GameObject> Children(GameObject go)
        {
            Transform t = go.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                GameObject child = t.GetChild(i).gameObject;
                if (child.activeSelf)
                {
                    yield return child;
                }
            }
        }

        private static IEnumerable<GameObject> Siblings(GameObject go) =>
            go.transform.parent == null ? Roots() : Children(go.transform.parent.gameObject);

        private static IEnumerable<GameObject> All()
        {
            var stack = new Stack<GameObject>(Roots().Reverse());
            while (stack.Count > 0)
            {
                GameObject go = stack.Pop();
                yield return go;
                foreach (GameObject child in Children(go).Reverse())
                {
                    stack.Push(child);
                }
            }
        }

        private static bool EndsWith(GameObject go, Step[] steps)
        {
            for (int i = steps.Length - 1; i >= 0; i--)
            {
                if (go == null || go.name != steps[i].Name
                    || (steps[i].Index >= 0 && Siblings(go).Where(g => g.name == go.name).ToList().IndexOf(go) != steps[i].Index))
                {
                    return false;
                }
                go = go.transform.parent?.gameObject;
            }
            return true;
        }

        private struct Step
        {
            public string Name;
            public int Index;

            public static Step Parse(string s)
            {
                int open = s.LastIndexOf('[');
                if (open > 0 && s.EndsWith("]") && int.TryParse(s.Substring(open + 1, s.Length - open - 2), out int n))
                {
                    return new Step { Name = s.Substring(0, open), Index = n };
                }
                return new Step { Name = s, Index = -1 };
            }
        }
    }
}
