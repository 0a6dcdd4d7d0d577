// Stand-in for UnityEngine.SceneManagement: scenes are built by the host's scene table.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>A loaded scene.</summary>
    public struct Scene : IEquatable<Scene>
    {
        readonly string _name;
        internal readonly int handle;
        readonly int _buildIndex;

        internal Scene(string name, int handle, int buildIndex)
        {
            _name = name;
            this.handle = handle;
            _buildIndex = buildIndex;
        }

        public string name => _name;
        public int buildIndex => _buildIndex;
        public bool isLoaded => handle != 0 && Engine.LoadedScenes.Contains(this);
        /// <summary>
        /// In this stub the path is always built from the name under Assets/Scenes; Unity gives the
        /// scene's real asset path.
        /// </summary>
        public string path => "Assets/Scenes/" + _name + ".unity";

        public bool IsValid() => handle != 0;

        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject go in Engine.LiveObjects())
                if (go.transform.parentInternal == null && go.sceneField.handle == handle)
                    list.Add(go);
            return list.ToArray();
        }

        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    /// <summary>Scene loading: LoadScene takes effect at the end of the frame.</summary>
    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount => Engine.LoadedScenes.Count - 1;

        public static Scene GetActiveScene() => Engine.ActiveScene;

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
                return false;
            Engine.ActiveScene = scene;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            // Only an exact name match counts here, and the DontDestroyOnLoad scene is skipped;
            // Unity also accepts a scene path or the last part of a Build Settings name.
            foreach (Scene s in Engine.LoadedScenes)
                if (s.name == name && s.handle != Engine.DontDestroyScene.handle)
                    return s;
            return default;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Engine.PendingScene = sceneName;
            Engine.PendingMode = mode;
        }

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode) => sceneLoaded?.Invoke(scene, mode);
    }
}
