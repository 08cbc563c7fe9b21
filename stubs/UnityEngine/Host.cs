// Stand-in for UnityEngine (Unity engine): the player loop the host drives (scenes, frames, input, quitting).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static MainThreadContext context;
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double lastFrameAt = -1;

        internal static readonly HashSet<KeyCode> pendingDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> pendingUp = new HashSet<KeyCode>();
        internal static readonly HashSet<int> pendingButtonDown = new HashSet<int>();
        internal static readonly HashSet<int> pendingButtonUp = new HashSet<int>();
        internal static float pendingScroll;

        public static GameObject PointerTarget { get; set; }

        public static Vector3 MousePosition { get; set; }

        internal static double RealTime => clock.Elapsed.TotalSeconds;

        public static void SetDataPath(string dir) => Application.SetDataDir(dir);

        public static bool QuitRequested => Application.quitRequested;

        public static GameObject[] Roots => Engine.Roots();

        public static GameObject CreatePrefab(string name) => new GameObject(name) { asset = true };

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static void LoadFirstScene(string name)
        {
            InstallContext();
            LoadScene(name);
        }

        internal static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the scene table.");
                return;
            }
            Engine.UnloadScene();
            SceneManager.active = new Scene(name);
            Engine.BeginDefer();
            try
            {
                build();
            }
            finally
            {
                Engine.EndDefer(Engine.Roots());
            }
            SceneManager.RaiseLoaded(SceneManager.active);
        }

        public static void KeyDown(KeyCode key) => pendingDown.Add(key);

        public static void KeyUp(KeyCode key) => pendingUp.Add(key);

        public static void MouseDown(int button) => pendingButtonDown.Add(button);

        public static void MouseUp(int button) => pendingButtonUp.Add(button);

        public static void Scroll(float notches) => pendingScroll += notches;

        public static void RunFrame()
        {
            InstallContext();
            double now = RealTime;
            float dt = Time.captureFramerate > 0 ? 1f / Time.captureFramerate : lastFrameAt < 0 ? 0.02f : (float)(now - lastFrameAt);
            lastFrameAt = now;
            if (Time.frameCount > 0)
            {
                Time.Advance(dt);
            }
            Time.frameCount++;
            Input.BeginFrame();
            context.RunPosted();
            Engine.RunStarts();
            // No FixedUpdate is sent in this loop, unlike Unity's player loop, which runs
            // FixedUpdate on a fixed timestep before Update.
            Engine.Broadcast("Update");
            Coroutines.Tick(false);
            Engine.RunStarts();
            Engine.Broadcast("LateUpdate");
            Coroutines.Tick(true);
            Engine.ProcessDestroys();
            SceneManager.RunPendingLoads();
        }

        public static void Quit()
        {
            Application.RaiseQuitting();
            foreach (MonoBehaviour b in Engine.behaviours.ToArray())
            {
                if (!b.destroyed && b.awoken && b.gameObject.InScene)
                {
                    Engine.Send(b, "OnApplicationQuit");
                }
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in Engine.objects.ToArray())
            {
                go.keepOnLoad = false;
                go.asset = false;
            }
            foreach (GameObject go in Engine.Roots())
            {
                Engine.DestroyNow(go);
            }
            Engine.Clear();
            Coroutines.Clear();
            SceneManager.Clear();
            Input.Clear();
            Time.Clear();
            Application.Clear();
            pendingDown.Clear();
            pendingUp.Clear();
            pendingButtonDown.Clear();
            pendingButtonUp.Clear();
            pendingScroll = 0;
            PointerTarget = null;
            MousePosition = Vector3.zero;
            GUIUtility.systemCopyBuffer = "";
            lastFrameAt = -1;
            context?.Drop();
        }

        private static void InstallContext()
        {
            if (context == null || context.Thread != Thread.CurrentThread)
            {
                context = new MainThreadContext();
            }
            if (SynchronizationContext.Current != context)
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            internal readonly Thread Thread = Thread.CurrentThread;

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == Thread)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                Post(s =>
                {
                    try
                    {
                        d(s);
                    }
                    finally
                    {
                        done.Set();
                    }
                }, state);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;

            internal void RunPosted()
            {
                int n = queue.Count;
                while (n-- > 0 && queue.TryDequeue(out (SendOrPostCallback d, object state) item))
                {
                    try
                    {
                        item.d(item.state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            internal void Drop() => queue.Clear();
        }
    }
}
