// Stand-in for FishNet's SceneManager (global scene loads started by the server).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FishNet.Managing.Scened
{
    /// <summary>
    /// Loads global scenes on the server: each scene not loaded yet comes in additively, the
    /// preferred scene becomes active, then OnLoadEnd reports the scenes. Remote clients are told
    /// the global scenes (at once, or when they connect) and load them the same way.
    /// </summary>
    public sealed class SceneManager : MonoBehaviour
    {
        private readonly List<string> _globalScenes = new List<string>();
        private string _activeScene;

        public event Action<SceneLoadEndEventArgs> OnLoadEnd;

        public void LoadGlobalScenes(SceneLoadData sceneLoadData)
        {
            NetworkManager networkManager = GetComponent<NetworkManager>();
            if (networkManager == null || !networkManager.IsServerStarted)
            {
                Debug.LogWarning("[FishNet] LoadGlobalScenes: the server is not started.");
                return;
            }

            List<string> names = new List<string>();
            foreach (SceneLookupData lookup in sceneLoadData.SceneLookupDatas)
            {
                names.Add(lookup.Name);
                if (!_globalScenes.Contains(lookup.Name))
                {
                    _globalScenes.Add(lookup.Name);
                }
            }

            if (sceneLoadData.PreferredActiveScene != null)
            {
                _activeScene = sceneLoadData.PreferredActiveScene.Lookup.Name;
            }

            StartCoroutine(LoadRoutine(names.ToArray(), _activeScene, networkManager));
        }

        /// <summary>The global scenes for a client that connects, or null when there are none.</summary>
        internal NetMessage GlobalScenesMessage()
        {
            return _globalScenes.Count == 0
                ? null
                : new NetMessage { Kind = NetMessage.Scenes, Items = _globalScenes.ToArray(), Name = _activeScene };
        }

        /// <summary>A remote client loads the global scenes the server named.</summary>
        internal void LoadGlobalScenesAsClient(string[] names, string activeScene)
        {
            StartCoroutine(LoadRoutine(names, activeScene, null));
        }

        /// <summary>Loads the scenes; on the server (networkManager given) then tells the remote clients.</summary>
        private IEnumerator LoadRoutine(string[] names, string activeScene, NetworkManager networkManager)
        {
            // One frame first, so a scene load the game asked for this frame is in place before
            // the check below and is not loaded twice.
            yield return null;

            foreach (string name in names)
            {
                if (!UnityEngine.SceneManagement.SceneManager.GetSceneByName(name).isLoaded)
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene(name, LoadSceneMode.Additive);
                    // A load takes effect at the end of the frame it is asked in, one scene a frame.
                    yield return null;
                }
            }

            List<Scene> loaded = new List<Scene>();
            foreach (string name in names)
            {
                Scene scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(name);
                if (scene.isLoaded)
                {
                    loaded.Add(scene);
                }
            }

            if (activeScene != null)
            {
                UnityEngine.SceneManagement.SceneManager.SetActiveScene(
                    UnityEngine.SceneManagement.SceneManager.GetSceneByName(activeScene));
            }

            if (networkManager != null && networkManager.IsServerStarted)
            {
                networkManager.ServerManager.SendToRemotes(
                    new NetMessage { Kind = NetMessage.Scenes, Items = names, Name = activeScene }, null);
            }

            OnLoadEnd?.Invoke(new SceneLoadEndEventArgs(loaded.ToArray()));
        }
    }
}
