using FishNet.Connection;
using UnityEngine;

/// <summary>
/// Server side: spawns each connection's player at a hub spawn point. Declared with the members
/// its callers use; the networking issue writes it.
/// </summary>
public class ArenaHubSpawner : MonoBehaviour
{
    public bool ConnectionHasPlayer(NetworkConnection conn)
    {
        return false;
    }

    public void RespawnPlayerForConnection(NetworkConnection conn, ArenaNetworkScenes.RequestHubBroadcast msg)
    {
    }

    public void SpawnMissingPlayers()
    {
    }
}
