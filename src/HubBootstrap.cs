using UnityEngine;

/// <summary>
/// Hub scene start: local player, camera and the offline fallback body. Declared with the members
/// its callers use; the hub issue writes it.
/// </summary>
public class HubBootstrap : MonoBehaviour
{
    /// <summary>Removes the players PlayerFactory made locally, leaving the networked one.</summary>
    public static void DestroyLocalFactoryPlayers()
    {
    }

    /// <summary>Points the camera at the owned network player, else the local one.</summary>
    public static void BindCameraToOwnerOrLocal()
    {
    }

    /// <summary>Spawns an offline hub body when no network player arrives.</summary>
    public void SpawnOfflineFallback()
    {
    }
}
