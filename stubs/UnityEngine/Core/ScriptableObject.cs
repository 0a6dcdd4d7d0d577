// Stand-in for UnityEngine's ScriptableObject, TextAsset and Resources (read from the game's Resources folder).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>A data object that lives outside scenes.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            MethodLookup(so, "Awake");
            MethodLookup(so, "OnEnable");
            return so;
        }

        static void MethodLookup(ScriptableObject so, string name)
        {
            var m = so.GetType().GetMethod(name, System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (m != null && m.GetParameters().Length == 0)
                m.Invoke(so, null);
        }
    }

    /// <summary>
    /// Assets under the game's Resources folder (copied beside the game assembly). No art ships: a file
    /// there is a blank placeholder, loaded as an empty asset of the asked type named after the file; a
    /// model asked as a GameObject is a blank prefab, the same one on every load.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            foreach (string file in Files(path, false))
                return Create<T>(file);
            return null;
        }

        public static Object Load(string path) => Load<Object>(path);

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            foreach (string file in Files(path, true))
            {
                T asset = Create<T>(file);
                if (asset != null)
                    list.Add(asset);
            }
            return list.ToArray();
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var list = new List<Object>();
            foreach (string file in Files(path, true))
            {
                Object asset = Create(systemTypeInstance, file);
                if (asset != null)
                    list.Add(asset);
            }
            return list.ToArray();
        }

        static IEnumerable<string> Files(string path, bool all)
        {
            string full = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            if (all && Directory.Exists(full))
            {
                foreach (string f in Directory.GetFiles(full, "*", SearchOption.AllDirectories))
                    yield return f;
                yield break;
            }
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
                yield break;
            foreach (string f in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
                yield return f;
        }

        static T Create<T>(string file) where T : Object => Create(typeof(T), file) as T;

        static Object Create(Type type, string file)
        {
            if (type == typeof(Object))
                type = typeof(TextAsset);
            if (type == typeof(GameObject))
                return Prefab(file);
            if (typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                return null;
            Object asset;
            try
            {
                asset = (Object)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return null;
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            // A placeholder clip (an empty file: no art ships) lasts one second, so it can play.
            if (asset is AnimationClip clip)
                clip.length = 1f;
            return asset;
        }

        static GameObject Prefab(string file)
        {
            if (!_prefabs.TryGetValue(file, out GameObject prefab))
                _prefabs[file] = prefab = Engine.MakeAsset(new GameObject(Path.GetFileNameWithoutExtension(file)));
            return prefab;
        }
    }

    /// <summary>A text file asset.</summary>
    public class TextAsset : Object { }
}
