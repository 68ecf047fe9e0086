// Stand-in for UnityEngine (core): JsonUtility with Unity's rules (serialized fields of [Serializable] types, arrays
// and List<T>; no dictionaries, properties or System types such as TimeSpan; object references as instanceID).
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null) return "";
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint }))
                WriteObject(w, obj);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            // A MonoBehaviour or ScriptableObject type is created here like any other type, while
            // Unity throws an ArgumentException for these and only lets FromJsonOverwrite fill
            // them.
            var obj = New(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }
        public static void FromJsonOverwrite(string json, object obj)
        {
            // Like Unity, text that is not JSON throws an ArgumentException.
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            using (doc) ReadObject(doc.RootElement, obj);
        }

        // Like Unity, a type without a parameterless constructor is made without running one.
        static object New(Type t) => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static void WriteObject(Utf8JsonWriter w, object obj)
        {
            w.WriteStartObject();
            foreach (var f in SerializedFields.Fields(obj.GetType()))
            {
                if (!SerializedFields.Serializable(f.FieldType)) continue;
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t == typeof(float)) w.WriteNumberValue((float)v);
            else if (t == typeof(double)) w.WriteNumberValue((double)v);
            else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToDecimal(v));
            else if (t.IsArray || typeof(IList).IsAssignableFrom(t))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null) foreach (var e in (IList)v) WriteValue(w, e, et);
                w.WriteEndArray();
            }
            // Unity writes a null plain object as a default one.
            else WriteObject(w, v ?? New(t));
        }

        static void ReadObject(JsonElement e, object obj)
        {
            if (e.ValueKind != JsonValueKind.Object) return;
            foreach (var f in SerializedFields.Fields(obj.GetType()))
                if (SerializedFields.Serializable(f.FieldType) && e.TryGetProperty(f.Name, out var p))
                    f.SetValue(obj, ReadValue(p, f.FieldType, f.GetValue(obj)));
        }

        static object ReadValue(JsonElement e, Type t, object current)
        {
            if (typeof(Object).IsAssignableFrom(t))
                return e.ValueKind == JsonValueKind.Object && e.TryGetProperty("instanceID", out var id) ? Object.FromInstanceID(id.GetInt32()) : null;
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : current;
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False ? e.GetBoolean() : current;
            if (t.IsEnum) return e.ValueKind == JsonValueKind.Number ? Enum.ToObject(t, e.GetInt64()) : current;
            if (t.IsPrimitive) return e.ValueKind == JsonValueKind.Number ? Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture) : current;
            if (t.IsArray || typeof(IList).IsAssignableFrom(t))
            {
                if (e.ValueKind != JsonValueKind.Array) return current;
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(et));
                foreach (var item in e.EnumerateArray()) list.Add(ReadValue(item, et, et.IsValueType ? Activator.CreateInstance(et) : null));
                if (!t.IsArray) return list;
                var arr = Array.CreateInstance(et, list.Count);
                list.CopyTo(arr, 0);
                return arr;
            }
            var obj = current ?? New(t);
            ReadObject(e, obj);
            return obj;
        }
    }
}
