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
    /// preferred scene becomes active, then OnLoadEnd reports the scenes.
    /// </summary>
    public sealed class SceneManager : MonoBehaviour
    {
        public event Action<SceneLoadEndEventArgs> OnLoadEnd;

        public void LoadGlobalScenes(SceneLoadData sceneLoadData)
        {
            NetworkManager networkManager = GetComponent<NetworkManager>();
            if (networkManager == null || !networkManager.IsServerStarted)
            {
                Debug.LogWarning("[FishNet] LoadGlobalScenes: the server is not started.");
                return;
            }

            StartCoroutine(LoadRoutine(sceneLoadData));
        }

        private IEnumerator LoadRoutine(SceneLoadData data)
        {
            // One frame first, so a scene load the game asked for this frame is in place before
            // the check below and is not loaded twice.
            yield return null;

            foreach (SceneLookupData lookup in data.SceneLookupDatas)
            {
                if (!UnityEngine.SceneManagement.SceneManager.GetSceneByName(lookup.Name).isLoaded)
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene(lookup.Name, LoadSceneMode.Additive);
                    // A load takes effect at the end of the frame it is asked in, one scene a frame.
                    yield return null;
                }
            }

            List<Scene> loaded = new List<Scene>();
            foreach (SceneLookupData lookup in data.SceneLookupDatas)
            {
                Scene scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(lookup.Name);
                if (scene.isLoaded)
                {
                    loaded.Add(scene);
                }
            }

            if (data.PreferredActiveScene != null)
            {
                UnityEngine.SceneManagement.SceneManager.SetActiveScene(
                    UnityEngine.SceneManagement.SceneManager.GetSceneByName(data.PreferredActiveScene.Lookup.Name));
            }

            OnLoadEnd?.Invoke(new SceneLoadEndEventArgs(loaded.ToArray()));
        }
    }
}
