// Stand-in for UnityEngine (Unity engine): the deep copy behind Object.Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly object Keep = new object();
        private static readonly Assembly StubsAssembly = typeof(Cloner).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays = false)
        {
            if (original is null || original.destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Type type = original.GetType();
                var copy = (Object)(type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type));
                CopyFields(original, copy, new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so)
                {
                    Engine.scriptables.Add(so);
                    Engine.Send(so, "Awake");
                    Engine.Send(so, "OnEnable");
                }
                return copy;
            }
            var map = new Dictionary<object, object>();
            GameObject root;
            Engine.BeginDefer();
            try
            {
                root = CloneTree(srcGo, map);
                root.name = srcGo.name + "(Clone)";
                foreach (KeyValuePair<object, object> pair in map)
                {
                    if (pair.Key is Component)
                    {
                        CopyFields(pair.Key, pair.Value, map);
                    }
                }
                if (parent != null)
                {
                    root.transform.SetParent(parent, worldPositionStays);
                }
                else
                {
                    root.transform.SetPositionAndRotation(srcGo.transform.position, srcGo.transform.rotation);
                }
            }
            finally
            {
                Engine.EndDefer(Array.Empty<GameObject>());
            }
            Engine.Wake(root);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform);
            go.tag = src.tag;
            go.layer = src.layer;
            if (!src.activeSelf)
            {
                go.SetActive(false);
            }
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.owner = go;
                go.components.Add(copy);
                Engine.Added(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cg = CloneTree(child.gameObject, map);
                cg.transform.parentT = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool stub = t.Assembly == StubsAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    // Fields of stub types are copied whatever their visibility, while Unity
                    // copies only their serialized state.
                    if (stub || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly))
                    {
                        yield return f;
                    }
                }
            }
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                object v = Copy(f.GetValue(src), map, depth);
                if (v != Keep)
                {
                    f.SetValue(dst, v);
                }
            }
        }

        private static object Copy(object value, Dictionary<object, object> map, int depth)
        {
            // A null reference stays null, whereas Unity gives a null field of a serializable
            // class type a new instance in the clone.
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out object m) ? m : o;
            }
            Type t = value.GetType();
            if (t.IsValueType || value is string)
            {
                return value;
            }
            if (depth > 10 || value is Delegate)
            {
                return Keep;
            }
            if (value is UnityEventBase)
            {
                // The clone gets a fresh empty event, so persistent listeners set on the original
                // are dropped; Unity copies them.
                return Activator.CreateInstance(t, true);
            }
            if (value is Array a)
            {
                var arr = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e = Copy(a.GetValue(i), map, depth + 1);
                    if (e == Keep)
                    {
                        return Keep;
                    }
                    arr.SetValue(e, i);
                }
                return arr;
            }
            // Dictionaries are copied here, though Unity's serializer skips Dictionary fields and
            // leaves the clone with its own initial value.
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
            {
                if (value is IDictionary d)
                {
                    var nd = (IDictionary)Activator.CreateInstance(t);
                    foreach (DictionaryEntry e in d)
                    {
                        object v = Copy(e.Value, map, depth + 1);
                        if (v == Keep)
                        {
                            return Keep;
                        }
                        nd[e.Key] = v;
                    }
                    return nd;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)value)
                {
                    object v = Copy(e, map, depth + 1);
                    if (v == Keep)
                    {
                        return Keep;
                    }
                    list.Add(v);
                }
                return list;
            }
            bool copyable = t.Assembly == StubsAssembly || (t.IsSerializable && !t.Assembly.GetName().Name.StartsWith("System") && t.Assembly != typeof(object).Assembly);
            if (!copyable || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null)
            {
                return Keep;
            }
            object copy = Activator.CreateInstance(t, true);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }
    }
}
