// Stand-in for UnityEngine (Unity engine): JsonUtility writing public and [SerializeField] fields as JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            var stream = new MemoryStream();
            var options = new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var w = new Utf8JsonWriter(stream, options))
            {
                WriteObject(w, obj, 0);
            }
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))
                    {
                        yield return f;
                    }
                }
            }
        }

        private static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return Serializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serializable(t.GetGenericArguments()[0]);
            }
            return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType && t.Namespace?.StartsWith("System") != true;
        }

        private static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            if (depth < 10)
            {
                foreach (FieldInfo f in Fields(obj.GetType()))
                {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.GetValue(obj), f.FieldType, depth);
                }
            }
            w.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            switch (v)
            {
                case null when t == typeof(string):
                    w.WriteStringValue("");
                    break;
                case null when t.IsArray || typeof(IList).IsAssignableFrom(t):
                    w.WriteStartArray();
                    w.WriteEndArray();
                    break;
                case null when typeof(Object).IsAssignableFrom(t):
                    w.WriteStartObject();
                    w.WriteNumber("instanceID", 0);
                    w.WriteEndObject();
                    break;
                // In this stub, a null field of a plain serializable class type is written as JSON
                // null, unlike Unity, which writes such a field as an object holding that class's
                // default field values.
                case null:
                    w.WriteNullValue();
                    break;
                case string s:
                    w.WriteStringValue(s);
                    break;
                case bool b:
                    w.WriteBooleanValue(b);
                    break;
                case Enum e:
                    w.WriteNumberValue(Convert.ToInt64(e));
                    break;
                case float f:
                    w.WriteNumberValue(f);
                    break;
                case double d:
                    w.WriteNumberValue(d);
                    break;
                case char c:
                    w.WriteNumberValue(c);
                    break;
                case Object o:
                    w.WriteStartObject();
                    w.WriteNumber("instanceID", o.GetInstanceID());
                    w.WriteEndObject();
                    break;
                case IList list:
                    w.WriteStartArray();
                    foreach (object item in list)
                    {
                        WriteValue(w, item, item?.GetType() ?? typeof(object), depth + 1);
                    }
                    w.WriteEndArray();
                    break;
                default:
                    if (t.IsPrimitive || v.GetType().IsPrimitive)
                    {
                        w.WriteNumberValue(Convert.ToDecimal(v));
                    }
                    else
                    {
                        WriteObject(w, v, depth + 1);
                    }
                    break;
            }
        }
    }
}
