// Stand-in for the Unity player: runs frames and carries out the input commands of a script.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using SFB;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Player
{
    // A command that cannot be carried out (no object at PATH, not an input field, a bad argument...).
    public class CommandException : Exception
    {
        public CommandException(string message) : base(message)
        {
        }
    }

    public static class Runner
    {
        private const double FrameSeconds = 1.0 / 60;
        private const float UntilSeconds = 60;
        private const int MouseSteps = 10;

        private static readonly Dictionary<string, KeyCode> Modifiers = new Dictionary<string, KeyCode>(StringComparer.OrdinalIgnoreCase)
        {
            ["ctrl"] = KeyCode.LeftControl,
            ["shift"] = KeyCode.LeftShift,
            ["alt"] = KeyCode.LeftAlt,
            ["cmd"] = KeyCode.LeftCommand,
        };

        public static bool Quitted { get; private set; }

        // Starts the program afresh: persistentDataPath is dataDir, the first scene is scene (or the scene table's first).
        public static void Start(string dataDir, string scene = null)
        {
            scene ??= SceneTable.FirstScene;
            if (!SceneTable.Has(scene))
            {
                throw new CommandException("no scene " + scene + " in the scene table");
            }
            Host.Reset();
            StandaloneFileBrowser.Answers.Clear();
            Quitted = false;
            Host.SetDataPath(dataDir);
            SceneTable.Register();
            Host.LoadFirstScene(scene);
        }

        // One frame, at most 60 a second. When the program asked to quit (Application.Quit), it quits as Unity does.
        public static void Frame()
        {
            if (Quitted)
            {
                return;
            }
            var watch = Stopwatch.StartNew();
            Host.RunFrame();
            if (Host.QuitRequested)
            {
                Quit();
            }
            int left = (int)((FrameSeconds - watch.Elapsed.TotalSeconds) * 1000);
            if (left > 0)
            {
                Thread.Sleep(left);
            }
        }

        public static void Wait(float seconds)
        {
            float end = Time.time + seconds;
            do
            {
                Frame();
            }
            while (!Quitted && Time.time < end);
        }

        // Runs frames until the condition holds (true) or the time is up or the program quit (false).
        public static bool Until(Func<bool> condition, float seconds = UntilSeconds)
        {
            float end = Time.time + seconds;
            while (!condition())
            {
                if (Quitted || Time.time >= end)
                {
                    return false;
                }
                Frame();
            }
            return true;
        }

        public static void Quit()
        {
            if (!Quitted)
            {
                Quitted = true;
                Host.Quit();
            }
        }

        // Carries out one command line; throws CommandException when it cannot. Exceptions from the program's own
        // code while an event is delivered are logged as [error] and the player goes on, as Unity does.
        public static void Execute(string line)
        {
            var args = Split(line);
            if (args.Count == 0)
            {
                return;
            }
            try
            {
                Dispatch(line, args);
            }
            catch (CommandException)
            {
                throw;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        private static void Dispatch(string line, List<(string text, int at)> args)
        {
            string Arg(int i) => i < args.Count ? args[i].text : throw new CommandException(args[0].text + ": argument missing");
            string Rest(int i) => i < args.Count ? Unquote(line.Substring(args[i].at).Trim()) : null;
            switch (args[0].text)
            {
                case "wait":
                    Wait(Number(Arg(1)));
                    break;
                case "until":
                    WaitFor(Arg(1), Rest(2));
                    break;
                case "click":
                    Held(args.Skip(2), () => Click(Require(Arg(1)), 0, 1));
                    break;
                case "dclick":
                    GameObject target = Require(Arg(1));
                    Held(args.Skip(2), () =>
                    {
                        Click(target, 0, 1);
                        Click(target, 0, 2);
                    });
                    break;
                case "rclick":
                    Held(args.Skip(2), () => Click(Require(Arg(1)), 1, 1));
                    break;
                case "mapclick":
                    bool right = args.Count > 3 && Arg(3) == "right";
                    Held(args.Skip(right ? 4 : 3), () => MapClick(Number(Arg(1)), Number(Arg(2)), right ? 1 : 0));
                    break;
                case "type":
                    if (!UIHost.Type(Require(Arg(1)), Rest(2) ?? ""))
                    {
                        throw new CommandException("no input field at " + Arg(1));
                    }
                    Frame();
                    break;
                case "set":
                    Set(Arg(1), Arg(2));
                    break;
                case "key":
                    Key(Arg(1), args.Skip(2).Select(a => a.text));
                    break;
                case "drag":
                    Drag(Require(Arg(1)), Require(Arg(2)));
                    break;
                case "mouse":
                    Mouse(args.Skip(1).Select(a => a.text).ToList());
                    break;
                case "scroll":
                    Host.Scroll(Number(Arg(1)));
                    Frame();
                    break;
                case "files":
                    StandaloneFileBrowser.Answers.Enqueue(args.Skip(1).Select(a => Path.GetFullPath(a.text)).ToArray());
                    break;
                case "tree":
                    Console.Out.Write(Tree.Print(args.Count > 1 ? Arg(1) : null));
                    break;
                case "quit":
                    Quit();
                    break;
                default:
                    throw new CommandException("unknown command " + args[0].text);
            }
        }

        private static GameObject Require(string path) => Tree.Find(path) ?? throw new CommandException("no active object at " + path);

        private static void WaitFor(string path, string text)
        {
            bool There()
            {
                GameObject go = Tree.Find(path);
                return go != null && (text == null || Tree.Shows(go, text));
            }
            if (!Until(There) && !Quitted)
            {
                throw new CommandException("until " + path + (text == null ? "" : " " + text) + ": not there after " + UntilSeconds + " s");
            }
        }

        // The button goes down over the object for a frame; the UI then gets the press and the click, and the button
        // comes up for a frame.
        private static void Click(GameObject target, int button, int count)
        {
            Host.PointerTarget = target;
            Host.MouseDown(button);
            Frame();
            // Unlike Unity's EventSystem, which raises a click only when the button comes up, the
            // UI here gets the click before the frame in which the button comes up.
            if (target != null && target.activeInHierarchy)
            {
                var which = button == 1 ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left;
                UIHost.Click(target, which, count);
            }
            Host.MouseUp(button);
            Frame();
        }

        private static void MapClick(float lon, float lat, int button)
        {
            var map = UnityEngine.Object.FindObjectOfType<ArcGISMapComponent>() ?? throw new CommandException("mapclick: no map in the scene");
            Camera camera = Camera.main ?? throw new CommandException("mapclick: no main camera");
            Vector3 place = map.GeographicToEngine(new ArcGISPoint(lon, lat, 0, ArcGISSpatialReference.WGS84()));
            Vector3 screen = camera.WorldToScreenPoint(place);
            screen.z = 0;
            bool seen = screen.x >= 0 && screen.x < Screen.width && screen.y >= 0 && screen.y < Screen.height
                && Physics.Raycast(camera.ScreenPointToRay(screen), out RaycastHit hit, float.PositiveInfinity, LayerMask.GetMask("Default"))
                && Vector3.Distance(hit.point, place) <= 0.01f * Vector3.Distance(camera.transform.position, place);
            if (!seen)
            {
                throw new CommandException("mapclick: " + lon + " " + lat + " is not in view");
            }
            Host.PointerTarget = null;
            UIHost.Hover(null);
            Host.MousePosition = screen;
            Host.MouseDown(button);
            Frame();
            Host.MouseUp(button);
            Frame();
        }

        private static void Set(string path, string value)
        {
            bool done;
            try
            {
                done = UIHost.Set(Require(path), value);
            }
            catch (FormatException)
            {
                throw new CommandException("set: bad value " + value);
            }
            if (!done)
            {
                throw new CommandException("no slider, toggle or dropdown at " + path);
            }
            Frame();
        }

        // Runs a pointer command with the modifier keys held down through it.
        private static void Held(IEnumerable<(string text, int at)> modifiers, Action command)
        {
            var keys = modifiers.Select(m => KeyOf(m.text)).ToList();
            keys.ForEach(Host.KeyDown);
            try
            {
                command();
            }
            finally
            {
                keys.ForEach(Host.KeyUp);
                if (keys.Count > 0)
                {
                    Frame();
                }
            }
        }

        private static void Key(string name, IEnumerable<string> modifiers)
        {
            var keys = modifiers.Select(KeyOf).Append(KeyOf(name)).ToList();
            keys.ForEach(Host.KeyDown);
            Frame();
            keys.ForEach(Host.KeyUp);
            Frame();
        }

        private static KeyCode KeyOf(string name)
        {
            if (Modifiers.TryGetValue(name, out KeyCode key) || Enum.TryParse(name, true, out key) && !int.TryParse(name, out _))
            {
                return key;
            }
            throw new CommandException("no key " + name);
        }

        private static void Drag(GameObject source, GameObject target)
        {
            Host.PointerTarget = source;
            Host.MouseDown(0);
            Frame();
            // The whole drag is delivered between two frames, and no frame runs while it moves. In
            // Unity, the drag events arrive over the frames the mouse moves through.
            UIHost.Drag(source, target, source.transform.position, target.transform.position);
            Host.MouseUp(0);
            Frame();
        }

        // mouse X1 Y1 X2 Y2 [BUTTON] [MOD...]: off the UI, over several frames, the button held if given.
        private static void Mouse(List<string> args)
        {
            if (args.Count < 4)
            {
                throw new CommandException("mouse: X1 Y1 X2 Y2 needed");
            }
            var from = new Vector3(Number(args[0]), Number(args[1]), 0);
            var to = new Vector3(Number(args[2]), Number(args[3]), 0);
            int button = args.Count > 4 && int.TryParse(args[4], out int b) && b >= 0 && b <= 2 ? b : -1;
            var keys = args.Skip(button < 0 ? 4 : 5).Select(KeyOf).ToList();
            Host.PointerTarget = null;
            UIHost.Hover(null);
            Host.MousePosition = from;
            keys.ForEach(Host.KeyDown);
            if (button >= 0)
            {
                Host.MouseDown(button);
            }
            Frame();
            for (int i = 1; i <= MouseSteps; i++)
            {
                Host.MousePosition = Vector3.Lerp(from, to, (float)i / MouseSteps);
                Frame();
            }
            if (button >= 0)
            {
                Host.MouseUp(button);
            }
            keys.ForEach(Host.KeyUp);
            Frame();
        }

        private static float Number(string s) =>
            float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : throw new CommandException("not a number: " + s);

        // Words separated by spaces; "double quotes" keep spaces inside one word. Each word with where it starts.
        private static List<(string text, int at)> Split(string line)
        {
            var words = new List<(string, int)>();
            int i = 0;
            while (i < line.Length)
            {
                if (char.IsWhiteSpace(line[i]))
                {
                    i++;
                    continue;
                }
                int start = i;
                if (line[i] == '"')
                {
                    int end = line.IndexOf('"', i + 1);
                    end = end < 0 ? line.Length : end;
                    words.Add((line.Substring(i + 1, end - i - 1), start));
                    i = end + 1;
                    continue;
                }
                while (i < line.Length && !char.IsWhiteSpace(line[i]))
                {
                    i++;
                }
                words.Add((line.Substring(start, i - start), start));
            }
            return words;
        }

        private static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;
    }
}
