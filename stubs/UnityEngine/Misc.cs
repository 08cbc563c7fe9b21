// Stand-in for UnityEngine (Unity engine): Debug, Time, Application, Screen, Cursor, Random, GUIUtility, Resources, AsyncOperation.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        private static readonly object gate = new object();

        private static void Write(string prefix, object message)
        {
            lock (gate)
            {
                Console.Out.WriteLine(prefix + message);
                Console.Out.Flush();
            }
        }

        public static void Log(object message) => Write("[log] ", message);

        public static void Log(object message, Object context) => Log(message);

        public static void LogWarning(object message) => Write("[warn] ", message);

        public static void LogWarning(object message, Object context) => LogWarning(message);

        public static void LogError(object message) => Write("[error] ", message);

        public static void LogError(object message, Object context) => LogError(message);

        public static void LogException(Exception exception) => Write("[error] ", exception);

        /// <summary>
        /// Both draw methods do nothing here, whereas Unity draws the line or ray in the Scene view
        /// for the given duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f)
        {
        }
    }

    public static class Time
    {
        private static float captureRate;

        public static float deltaTime { get; private set; } = 0.02f;
        public static float time { get; private set; }
        public static float unscaledDeltaTime => deltaTime;
        public static float unscaledTime => time;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => time;
        public static int frameCount { get; internal set; }
        public static int captureFramerate
        {
            get => (int)Math.Round(captureRate);
            set => captureRate = value;
        }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
        }

        internal static void Clear()
        {
            deltaTime = 0.02f;
            time = 0;
            frameCount = 0;
            captureRate = 0;
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13,
    }

    public static class Application
    {
        private static string dataDir = Path.GetFullPath("data");

        public static event Action quitting;
        public static event Action<bool> focusChanged;

        public static string persistentDataPath => dataDir;
        public static string streamingAssetsPath => Path.Combine(dataDir, "StreamingAssets");
        public static string temporaryCachePath => Path.Combine(dataDir, "tmp");
        public static string dataPath => Path.Combine(dataDir, "Data");
        public static string version => "1.0.0";
        public static string unityVersion => "2022.3.0f1";
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        internal static void SetDataDir(string dir)
        {
            dataDir = Path.GetFullPath(dir);
            Directory.CreateDirectory(dataDir);
            Directory.CreateDirectory(temporaryCachePath);
        }

        /// <summary>
        /// Quit only sets a flag for the stub's own loop to read; a Unity player would begin
        /// shutting down the application.
        /// </summary>
        public static void Quit() => quitRequested = true;

        internal static bool quitRequested;

        /// <summary>
        /// OpenURL only logs the address here, whereas Unity opens it with the system's default
        /// handler, such as a browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);

        internal static void RaiseQuitting() => quitting?.Invoke();

        internal static void Clear()
        {
            quitting = null;
            focusChanged = null;
            quitRequested = false;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are fixed at 1920 by 1080 in this stub, unlike Unity, which reports the
        /// current window or screen size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static bool fullScreen { get; set; }
    }

    public enum CursorMode
    {
        Auto,
        ForceSoftware,
    }

    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }

    public static class Random
    {
        private static System.Random rng = new System.Random();

        /// <summary>
        /// NextDouble never reaches 1, so this stub never returns max, unlike Unity's float Range,
        /// which includes both ends.
        /// </summary>
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);

        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        /// <summary>
        /// Every path yields a new placeholder asset named after the path's file name, whereas
        /// Unity returns null when no resource exists at the path.
        /// </summary>
        public static Object Load(string path, Type type) => Placeholder.Asset(type, Path.GetFileName(path));
    }

    internal static class Placeholder
    {
        internal static Object Asset(Type type, string name)
        {
            Object o = Make(type, name);
            o.name = name;
            return o;
        }

        private static Object Make(Type type, string name)
        {
            if (type == typeof(GameObject) || type == typeof(Object) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name) { asset = true };
                return type == typeof(GameObject) || type == typeof(Object) ? go : go.GetComponent(type) ?? go.AddComponent(type);
            }
            if (type == typeof(Sprite))
            {
                return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return ScriptableObject.CreateInstance(type);
            }
            if (type == typeof(Material))
            {
                return new Material((Shader)null);
            }
            if (type == typeof(Texture) || type == typeof(Texture2D))
            {
                return new Texture2D(1, 1);
            }
            return (Object)Activator.CreateInstance(type, true);
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private volatile bool finished;

        public bool isDone => finished;
        public float progress => finished ? 1f : 0f;
        internal void Finish() => finished = true;
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
