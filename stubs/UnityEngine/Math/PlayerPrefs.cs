// Stand-in for UnityEngine's PlayerPrefs: key/value saves kept in one JSON file in the data folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Int, float and string values by key, read on first use from PlayerPrefs.json under
    /// Application.persistentDataPath and written back by Save.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";

        private static Dictionary<string, object> _values;

        private static Dictionary<string, object> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = Load();
                }
                return _values;
            }
        }

        public static int GetInt(string key, int defaultValue) =>
            Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value;

        public static float GetFloat(string key, float defaultValue) =>
            Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;

        public static float GetFloat(string key) => GetFloat(key, 0f);

        public static void SetFloat(string key, float value) => Values[key] = value;

        public static string GetString(string key) =>
            Values.TryGetValue(key, out object v) && v is string s ? s : "";

        public static void SetString(string key, string value) => Values[key] = value ?? "";

        public static bool HasKey(string key) => Values.ContainsKey(key);

        /// <summary>Writes every value to the file.</summary>
        public static void Save()
        {
            // Unselected values set but never saved are lost when the process ends: Unity also
            // writes PlayerPrefs to disk when the application quits, while this stub writes them
            // only when Save is called.
            if (_values == null)
            {
                return;
            }
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using MemoryStream stream = new MemoryStream();
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                writer.WriteStartObject();
                foreach (KeyValuePair<string, object> pair in _values)
                {
                    writer.WriteStartObject(pair.Key);
                    switch (pair.Value)
                    {
                        case int i:
                            writer.WriteString("type", "int");
                            writer.WriteNumber("value", i);
                            break;
                        case float f:
                            writer.WriteString("type", "float");
                            writer.WriteNumber("value", f);
                            break;
                        default:
                            writer.WriteString("type", "string");
                            writer.WriteString("value", (string)pair.Value);
                            break;
                    }
                    writer.WriteEndObject();
                }
                writer.WriteEndObject();
            }
            File.WriteAllBytes(path, stream.ToArray());
        }

        /// <summary>Drops the values held in memory so the next access reads the file again.</summary>
        internal static void Reload() => _values = null;

        private static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        private static Dictionary<string, object> Load()
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            string path = FilePath;
            if (!File.Exists(path))
            {
                return values;
            }
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));
            foreach (JsonProperty entry in doc.RootElement.EnumerateObject())
            {
                JsonElement value = entry.Value.GetProperty("value");
                switch (entry.Value.GetProperty("type").GetString())
                {
                    case "int":
                        values[entry.Name] = value.GetInt32();
                        break;
                    case "float":
                        values[entry.Name] = value.GetSingle();
                        break;
                    default:
                        values[entry.Name] = value.GetString();
                        break;
                }
            }
            return values;
        }
    }
}
