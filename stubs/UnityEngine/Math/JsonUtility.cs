// Stand-in for UnityEngine's JsonUtility: JSON text of objects by the engine's serialization rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Writes and reads the serialized fields of an object: public fields and [SerializeField]
    /// private ones of primitive, string, enum (as numbers), array, List and [Serializable]
    /// class or struct types. Properties, dictionaries, static, readonly and [NonSerialized]
    /// fields are left out; null strings, arrays and objects are written as "", [] and a
    /// default-constructed object.
    /// </summary>
    public static class JsonUtility
    {
        private const int MaxDepth = 10;

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            JsonWriterOptions options = new JsonWriterOptions
            {
                Indented = prettyPrint,
                IndentSize = 4,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };
            using MemoryStream stream = new MemoryStream();
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
            {
                WriteObject(writer, obj, 0);
            }
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>A new T filled from the JSON object; default(T) for empty text.</summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return default;
            }
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                {
                    throw new ArgumentException("JSON must represent an object type.");
                }
                // The target is built with Activator whatever its type, so no type is refused
                // here. Unity's FromJson instead rejects types derived from UnityEngine.Object,
                // such as MonoBehaviour or ScriptableObject.
                return (T)ReadObject(doc.RootElement, Activator.CreateInstance(typeof(T)), 0);
            }
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !IsSerializable(f.FieldType))
                    {
                        continue;
                    }
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                    {
                        yield return f;
                    }
                }
            }
        }

        private static bool IsSerializable(Type t)
        {
            if (IsLeaf(t))
            {
                return true;
            }
            Type element = ElementType(t);
            if (element != null)
            {
                return ElementType(element) == null && IsSerializable(element);
            }
            return IsSerializableObject(t);
        }

        private static bool IsLeaf(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);

        private static bool IsSerializableObject(Type t)
        {
            if (t.IsAbstract || t.IsPrimitive || typeof(Delegate).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t))
            {
                return false;
            }
            string ns = t.Namespace ?? "";
            if (ns == "System" || ns.StartsWith("System.", StringComparison.Ordinal))
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && ns == "UnityEngine");
        }

        /// <summary>The element type of an array or List, else null.</summary>
        private static Type ElementType(Type t)
        {
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return t.GetGenericArguments()[0];
            }
            return null;
        }

        private static void WriteObject(Utf8JsonWriter writer, object obj, int depth)
        {
            writer.WriteStartObject();
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                if (depth >= MaxDepth && !IsLeaf(f.FieldType))
                {
                    continue;
                }
                writer.WritePropertyName(f.Name);
                WriteValue(writer, f.FieldType, f.GetValue(obj), depth);
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, Type type, object value, int depth)
        {
            if (type == typeof(string))
            {
                writer.WriteStringValue((string)value ?? "");
            }
            else if (type == typeof(bool))
            {
                writer.WriteBooleanValue((bool)value);
            }
            else if (type == typeof(float))
            {
                writer.WriteNumberValue((float)value);
            }
            else if (type == typeof(double))
            {
                writer.WriteNumberValue((double)value);
            }
            else if (type == typeof(ulong))
            {
                writer.WriteNumberValue((ulong)value);
            }
            else if (type.IsEnum || type.IsPrimitive)
            {
                writer.WriteNumberValue(Convert.ToInt64(value));
            }
            else if (ElementType(type) is Type element)
            {
                writer.WriteStartArray();
                if (value != null)
                {
                    foreach (object item in (IEnumerable)value)
                    {
                        WriteValue(writer, element, item, depth + 1);
                    }
                }
                writer.WriteEndArray();
            }
            else
            {
                WriteObject(writer, value ?? Activator.CreateInstance(type), depth + 1);
            }
        }

        /// <summary>Sets the fields of target found in the JSON object; returns target (boxed for structs).</summary>
        private static object ReadObject(JsonElement json, object target, int depth)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (json.TryGetProperty(f.Name, out JsonElement value) && (depth < MaxDepth || IsLeaf(f.FieldType)))
                {
                    f.SetValue(target, ReadValue(value, f.FieldType, f.GetValue(target), depth));
                }
            }
            return target;
        }

        /// <summary>The value of type read from json; current when the JSON does not fit the type.</summary>
        private static object ReadValue(JsonElement json, Type type, object current, int depth)
        {
            JsonValueKind kind = json.ValueKind;
            if (type == typeof(string))
            {
                return kind == JsonValueKind.String ? json.GetString() : kind == JsonValueKind.Null ? "" : current;
            }
            if (type == typeof(bool))
            {
                return kind == JsonValueKind.True || kind == JsonValueKind.False ? json.GetBoolean() : current;
            }
            if (type.IsEnum || type.IsPrimitive)
            {
                if (kind != JsonValueKind.Number)
                {
                    return current;
                }
                if (type == typeof(float))
                {
                    return (float)json.GetDouble();
                }
                if (type == typeof(double))
                {
                    return json.GetDouble();
                }
                long whole = json.TryGetInt64(out long l) ? l : (long)json.GetDouble();
                return type.IsEnum ? Enum.ToObject(type, whole) : Convert.ChangeType(whole, type);
            }
            if (ElementType(type) is Type element)
            {
                IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                if (kind == JsonValueKind.Array)
                {
                    foreach (JsonElement item in json.EnumerateArray())
                    {
                        items.Add(ReadValue(item, element, NewValue(element), depth + 1));
                    }
                }
                if (!type.IsArray)
                {
                    return items;
                }
                Array array = Array.CreateInstance(element, items.Count);
                items.CopyTo(array, 0);
                return array;
            }
            object target = current ?? Activator.CreateInstance(type);
            return kind == JsonValueKind.Object ? ReadObject(json, target, depth + 1) : target;
        }

        private static object NewValue(Type type) => type == typeof(string) ? "" : Activator.CreateInstance(type);
    }
}
