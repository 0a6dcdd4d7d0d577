using FishNet;
using UnityEngine;

/// <summary>
/// Hub scene start: makes sure of the main camera, then waits for the networked player while a
/// client runs, or spawns the local player itself when offline.
/// </summary>
public class HubBootstrap : MonoBehaviour
{
    void Start()
    {
        // Runs after HubBuilder.Start (the component before it on the scene root), so the faction
        // spawns exist.
        ArenaSceneBootstrap.EnsureCamera();
        if (InstanceFinder.IsClientStarted)
            gameObject.AddComponent<HubWaitForNetPlayer>();
        else if (!InstanceFinder.IsServerStarted)
            SpawnOfflineFallback();
    }

    /// <summary>Removes the players PlayerFactory made locally, leaving the networked one.</summary>
    public static void DestroyLocalFactoryPlayers()
    {
        foreach (var p in FindObjectsByType<PlayerMove>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            if (p != null && p.GetComponent<NetworkPlayerController>() == null)
                Destroy(p.gameObject);
        }
    }

    /// <summary>Points the camera at the owned network player, else the local one.</summary>
    public static void BindCameraToOwnerOrLocal()
    {
        Camera cam = Camera.main;
        ThirdPersonCamera follow = cam != null ? cam.GetComponent<ThirdPersonCamera>() : null;
        if (follow == null)
            return;
        foreach (var p in FindObjectsByType<NetworkPlayerController>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            if (p != null && p.IsOwner)
            {
                follow.SetTarget(p.transform);
                return;
            }
        }
        PlayerMove local = FindAnyObjectByType<PlayerMove>();
        if (local != null)
            follow.SetTarget(local.transform);
    }

    /// <summary>
    /// Spawns the local hub body: at the character's saved logout pose when it has one, else at
    /// its faction's spawn.
    /// </summary>
    public void SpawnOfflineFallback()
    {
        GameSession session = GameSession.Ensure();
        Vector3 position = Vector3.zero;
        float yaw = 0f;
        Transform spawn = FindAnyObjectByType<HubBuilder>()?.SpawnForFaction(session.Faction);
        if (session.HasHubSpawnOverride)
        {
            position = session.HubSpawnOverride;
            yaw = session.HubSpawnYaw;
        }
        else if (spawn != null)
        {
            position = spawn.position;
            yaw = spawn.eulerAngles.y;
        }
        GameObject player = PlayerFactory.Create(position, session.SelectedClass, arenaMode: false);
        player.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        BindCameraToOwnerOrLocal();
    }
}
