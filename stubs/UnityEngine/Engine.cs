// Stand-in for UnityEngine (Unity engine): the engine's internal object registry, life-cycle messages and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<ScriptableObject> scriptables = new List<ScriptableObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static int deferDepth;

        internal static void Clear()
        {
            objects.Clear();
            scriptables.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            deferDepth = 0;
        }

        private static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out MethodInfo m))
            {
                return m;
            }
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0);
                if (m != null)
                {
                    break;
                }
            }
            messages[(type, name)] = m;
            return m;
        }

        internal static void Send(object target, string name)
        {
            MethodInfo m = Message(target.GetType(), name);
            if (m == null)
            {
                return;
            }
            try
            {
                object result = m.Invoke(target, null);
                // Any message that returns an IEnumerator is started as a coroutine here; Unity
                // logs an error instead for messages such as Awake or Update that cannot be
                // coroutines.
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal static void BeginDefer() => deferDepth++;

        internal static void EndDefer(IEnumerable<GameObject> roots)
        {
            deferDepth--;
            if (deferDepth == 0)
            {
                foreach (GameObject go in roots.ToArray())
                {
                    Wake(go);
                }
            }
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
            }
            if (deferDepth == 0 && c.gameObject.InScene && c.gameObject.activeInHierarchy)
            {
                WakeComponent(c);
            }
        }

        private static void WakeComponent(Component c)
        {
            if (c is not Behaviour b || b.destroyed)
            {
                return;
            }
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.live && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                Enable(b);
            }
        }

        internal static void Enable(Behaviour b)
        {
            b.live = true;
            Send(b, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            b.live = false;
            Send(b, "OnDisable");
        }

        internal static void Wake(GameObject go)
        {
            if (deferDepth > 0 || !go.InScene || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    WakeComponent(c);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Wake(child.gameObject);
            }
        }

        internal static void Sleep(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour b && b.live)
                {
                    Disable(b);
                }
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Sleep(child.gameObject);
            }
        }

        internal static void ActivityChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now && !wasActive)
            {
                Wake(go);
            }
            else if (!now && wasActive)
            {
                Sleep(go);
            }
        }

        internal static void RunStarts()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.live && !b.started && !b.destroyed)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
        }

        internal static void Broadcast(string name)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.live && b.started && !b.destroyed)
                {
                    Send(b, name);
                }
            }
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            obj.destroyQueued = true;
            pendingDestroy.Add((obj, Time.time + delay));
        }

        internal static void ProcessDestroys()
        {
            foreach ((Object obj, float time) in pendingDestroy.ToArray())
            {
                if (time <= Time.time)
                {
                    pendingDestroy.Remove((obj, time));
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy)
                    {
                        Sleep(go);
                    }
                    DestroyTree(go);
                    go.transform.parentT?.children.Remove(go.transform);
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component c:
                    if (c is Behaviour b && b.live)
                    {
                        Disable(b);
                    }
                    DestroyComponent(c);
                    c.gameObject.components.Remove(c);
                    break;
                case ScriptableObject so:
                    Send(so, "OnDisable");
                    Send(so, "OnDestroy");
                    so.destroyed = true;
                    scriptables.Remove(so);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                DestroyComponent(c);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            go.destroyed = true;
            objects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                behaviours.Remove(mb);
            }
            if (c is Behaviour b && b.awoken)
            {
                Send(b, "OnDestroy");
            }
            c.destroyed = true;
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return scriptables.Where(type.IsInstanceOfType).ToArray();
            }
            IEnumerable<GameObject> gos = objects.Where(g => g.InScene && (includeInactive || g.activeInHierarchy));
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                return gos.ToArray();
            }
            return gos.SelectMany(g => g.components.Where(c => !c.destroyed && type.IsInstanceOfType(c))).ToArray();
        }

        internal static GameObject[] Roots() => objects.Where(g => g.InScene && g.transform.parentT == null).ToArray();

        internal static int RootIndex(GameObject go) => Array.IndexOf(Roots(), go);

        internal static void UnloadScene()
        {
            foreach (GameObject go in Roots())
            {
                if (!go.keepOnLoad)
                {
                    DestroyNow(go);
                }
            }
        }
    }
}
