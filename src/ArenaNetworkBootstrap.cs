using FishNet;
using FishNet.Managing;
using FishNet.Transporting.Tugboat;
using UnityEngine;

/// <summary>
/// Creates, once, the NetworkManager object the networked game runs on: the NetworkManager with
/// its Tugboat transport and the ArenaNetworkLauncher, whose Awake adds the scene, join, hub-spawn
/// and dedicated-server helpers and applies the start mode. With a start mode on the command line
/// it is created at boot, so a dedicated server starts with no click.
/// </summary>
public static class ArenaNetworkBootstrap
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    private static void EnsureForStartMode()
    {
        // Without -startmode the object waits until Enter World asks for it.
        if (!string.IsNullOrEmpty(ArenaNetworkConfig.ResolveStartMode()))
        {
            EnsureNow();
        }
    }

    /// <summary>Creates the NetworkManager object unless one already exists.</summary>
    public static void EnsureNow()
    {
        if (InstanceFinder.NetworkManager != null)
        {
            return;
        }

        GameObject go = new GameObject("NetworkManager");
        Object.DontDestroyOnLoad(go);
        go.AddComponent<NetworkManager>();
        // The transport goes on before the launcher, whose Awake sets its port and may start it.
        go.AddComponent<Tugboat>();
        go.AddComponent<ArenaNetworkLauncher>();
    }
}
