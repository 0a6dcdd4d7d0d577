// Stand-in for the game's missing scene files: each scene is one root object holding the game's own bootstrap components.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>The scenes the Player can load, by name, with the components their root object holds.</summary>
public static class SceneTable
{
    static readonly Dictionary<string, Type[]> Scenes = new Dictionary<string, Type[]>
    {
        { SceneFlow.CharacterSelectScene, new[] { typeof(CharacterSelectBootstrap) } },
        { SceneFlow.HubScene, new[] { typeof(HubBuilder), typeof(HubBootstrap), typeof(BootRedirect) } },
        { SceneFlow.ArenaScene, new[] { typeof(ArenaSceneBootstrap), typeof(BootRedirect) } },
    };

    /// <summary>Builds the named scene's root object; false when the scene is not in the table.</summary>
    public static bool Build(string sceneName)
    {
        if (!Scenes.TryGetValue(sceneName, out Type[] components))
            return false;
        var root = new GameObject(sceneName);
        foreach (Type type in components)
            root.AddComponent(type);
        return true;
    }

    /// <summary>Boots the engine with the game assembly and loads the first scene, as the player starts.</summary>
    public static void Boot() => EngineHost.Boot(typeof(SceneFlow).Assembly, Build, SceneFlow.CharacterSelectScene);
}
