// Stand-in for the engine's project settings (layer names and tags), read from ProjectSettings.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Layer names and tags, loaded on first use from ProjectSettings.json beside the game's
    /// assemblies; without that file only the engine's built-in layers 0..5 and tags exist.
    /// </summary>
    internal static class ProjectSettings
    {
        public const int LayerCount = 32;

        private static string[] _layers;
        private static List<string> _tags;

        /// <summary>Layer names by index; an unnamed layer is "".</summary>
        public static string[] Layers
        {
            get
            {
                Load();
                return _layers;
            }
        }

        public static IReadOnlyList<string> Tags
        {
            get
            {
                Load();
                return _tags;
            }
        }

        /// <summary>The index of the named layer, or -1.</summary>
        public static int NameToLayer(string layerName)
        {
            string[] layers = Layers;
            for (int i = 0; i < LayerCount; i++)
            {
                if (layers[i].Length > 0 && layers[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>The name of the layer, or "" when it has none or is out of range.</summary>
        public static string LayerToName(int layer) => layer >= 0 && layer < LayerCount ? Layers[layer] : "";

        private static void Load()
        {
            if (_layers != null)
            {
                return;
            }
            string[] layers = new string[LayerCount];
            Array.Fill(layers, "");
            List<string> tags = new List<string>();
            string path = Path.Combine(AppContext.BaseDirectory, "ProjectSettings.json");
            if (File.Exists(path))
            {
                using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));
                foreach (JsonProperty layer in doc.RootElement.GetProperty("layers").EnumerateObject())
                {
                    layers[int.Parse(layer.Name)] = layer.Value.GetString();
                }
                foreach (JsonElement tag in doc.RootElement.GetProperty("tags").EnumerateArray())
                {
                    tags.Add(tag.GetString());
                }
            }
            else
            {
                layers[0] = "Default";
                layers[1] = "TransparentFX";
                layers[2] = "Ignore Raycast";
                layers[4] = "Water";
                layers[5] = "UI";
                tags.AddRange(new[] { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" });
            }
            _tags = tags;
            _layers = layers;
        }
    }
}
