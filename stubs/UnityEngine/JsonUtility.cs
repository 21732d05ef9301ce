// Stand-in for Unity's JsonUtility: the serialized fields (public or [SerializeField]) in declaration order,
// nested serializable classes and structs as objects, arrays and lists as arrays, enums as numbers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Writes and reads an object's serialized fields as JSON through System.Text.Json, recursing
    /// into nested objects and lists by each field's declared type.
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var stream = new MemoryStream();
            var options = new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var writer = new Utf8JsonWriter(stream, options)) WriteObject(writer, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        static void WriteObject(Utf8JsonWriter w, object obj)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in Object.SerializedFields(obj.GetType()))
            {
                // Fields holding a UnityEngine.Object are left out here, whereas Unity writes them
                // as an object holding the referenced instance's id.
                if (typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type type)
        {
            switch (v)
            {
                case null when type == typeof(string): w.WriteStringValue(""); return;
                case null when type.IsArray || typeof(IList).IsAssignableFrom(type): w.WriteStartArray(); w.WriteEndArray(); return;
                case null: WriteObject(w, Activator.CreateInstance(type)); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case float f: w.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture)); return;
                case double d: w.WriteRawValue(d.ToString("R", CultureInfo.InvariantCulture)); return;
                case Enum e: w.WriteNumberValue(Convert.ToInt64(e)); return;
                case IList list:
                    Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    w.WriteStartArray();
                    foreach (object item in list) WriteValue(w, item, element);
                    w.WriteEndArray();
                    return;
            }
            if (type.IsPrimitive) w.WriteRawValue(Convert.ToString(v, CultureInfo.InvariantCulture));
            else WriteObject(w, v);
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            using (JsonDocument doc = JsonDocument.Parse(json)) return (T)ReadObject(doc.RootElement, typeof(T));
        }

        static object ReadObject(JsonElement e, Type type)
        {
            object obj = Activator.CreateInstance(type);
            foreach (FieldInfo f in Object.SerializedFields(type))
            {
                if (e.TryGetProperty(f.Name, out JsonElement v)) f.SetValue(obj, ReadValue(v, f.FieldType));
            }
            return obj;
        }

        static object ReadValue(JsonElement e, Type type)
        {
            if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (type == typeof(bool)) return e.ValueKind == JsonValueKind.True;
            if (type.IsEnum) return Enum.ToObject(type, e.GetInt64());
            if (type.IsPrimitive) return Convert.ChangeType(e.GetDouble(), type, CultureInfo.InvariantCulture);
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (JsonElement item in e.EnumerateArray()) items.Add(ReadValue(item, element));
                if (type.IsArray)
                {
                    Array arr = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in items) list.Add(item);
                return list;
            }
            return ReadObject(e, type);
        }
    }
}
