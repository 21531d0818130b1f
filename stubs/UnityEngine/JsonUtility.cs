// Stand-in for Unity's JsonUtility (not Unity itself): public fields only, nested types and arrays,
// UnityEngine.Object fields as {"instanceID": N}.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint)
        {
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
            {
                Write(writer, obj, obj.GetType());
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>Sets only the fields that the JSON names; the others keep their values.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => Fill(JsonNode.Parse(json), objectToOverwrite);

        /// <summary>
        /// Every public instance field is taken. Unity also serializes private fields marked
        /// [SerializeField] and skips public fields marked [NonSerialized], so those fields come
        /// out differently here.
        /// </summary>
        static FieldInfo[] Fields(Type t) => t.GetFields(BindingFlags.Instance | BindingFlags.Public);

        static void Write(Utf8JsonWriter w, object v, Type t)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (t == typeof(string))
            {
                w.WriteStringValue((string)v ?? "");
            }
            else if (t == typeof(bool))
            {
                w.WriteBooleanValue((bool)v);
            }
            else if (t == typeof(float))
            {
                w.WriteNumberValue((float)v);
            }
            else if (t.IsPrimitive)
            {
                w.WriteNumberValue(Convert.ToDouble(v));
            }
            else if (t.IsArray)
            {
                w.WriteStartArray();
                foreach (var e in (Array)v ?? new object[0])
                {
                    Write(w, e, t.GetElementType());
                }
                w.WriteEndArray();
            }
            else
            {
                // A List<T> field arrives here and is written as {}, because List<T> has no public
                // instance fields. Unity writes such a field as a JSON array.
                w.WriteStartObject();
                foreach (var f in v == null ? new FieldInfo[0] : Fields(t))
                {
                    w.WritePropertyName(f.Name);
                    Write(w, f.GetValue(v), f.FieldType);
                }
                w.WriteEndObject();
            }
        }

        static object Fill(JsonNode node, object target)
        {
            foreach (var f in Fields(target.GetType()))
            {
                if (node[f.Name] is JsonNode value)
                {
                    f.SetValue(target, Read(value, f.FieldType, f.GetValue(target)));
                }
            }
            return target;
        }

        static object Read(JsonNode n, Type t, object current)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                return Object.live.TryGetValue((int)n["instanceID"], out var o) && t.IsInstanceOfType(o) ? o : null;
            }
            if (t == typeof(string))
            {
                return (string)n;
            }
            if (t == typeof(bool))
            {
                return (bool)n;
            }
            if (t.IsPrimitive)
            {
                return Convert.ChangeType((double)n, t);
            }
            if (t.IsArray)
            {
                var items = n.AsArray();
                var array = Array.CreateInstance(t.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(Read(items[i], t.GetElementType(), null), i);
                }
                return array;
            }
            return Fill(n, current ?? Activator.CreateInstance(t, true));
        }
    }
}
