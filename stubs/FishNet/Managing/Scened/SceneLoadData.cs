// Stand-in for FishNet's scene load description (SceneLoadData and the types it is built from).
using FishNet.Object;

namespace FishNet.Managing.Scened
{
    /// <summary>Which scenes a global load brings in and how.</summary>
    public class SceneLoadData
    {
        public SceneLookupData[] SceneLookupDatas;
        public NetworkObject[] MovedNetworkObjects = new NetworkObject[0];
        public ReplaceOption ReplaceScenes = ReplaceOption.None;
        public PreferredScene PreferredActiveScene;
        public LoadOptions Options = new LoadOptions();

        public SceneLoadData(string sceneName)
        {
            SceneLookupDatas = new[] { new SceneLookupData(sceneName) };
        }
    }

    /// <summary>A scene named for loading.</summary>
    public class SceneLookupData
    {
        public string Name;

        public SceneLookupData(string name)
        {
            Name = name;
        }
    }

    /// <summary>The scene to make active once the load is done.</summary>
    public class PreferredScene
    {
        internal readonly SceneLookupData Lookup;

        public PreferredScene(SceneLookupData lookup)
        {
            Lookup = lookup;
        }
    }

    /// <summary>Options of a scene load.</summary>
    public class LoadOptions
    {
        /// <summary>Unload the scene once no client uses it.</summary>
        public bool AutomaticallyUnload = true;
    }

    /// <summary>Which loaded scenes a load replaces.</summary>
    public enum ReplaceOption
    {
        None
    }
}
