// Stand-in for FishNet's SceneLoadEndEventArgs (what OnLoadEnd reports).
using UnityEngine.SceneManagement;

namespace FishNet.Managing.Scened
{
    /// <summary>The scenes a finished load brought in.</summary>
    public struct SceneLoadEndEventArgs
    {
        public Scene[] LoadedScenes;

        internal SceneLoadEndEventArgs(Scene[] loadedScenes)
        {
            LoadedScenes = loadedScenes;
        }
    }
}
