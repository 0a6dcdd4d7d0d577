using System.Collections.Generic;
using FishNet;
using FishNet.Component.Transforming;
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;

/// <summary>
/// Server side, on the NetworkManager object in place of FishNet's PlayerSpawner: builds each
/// connection's player as its prefab would be (NetworkObject, NetworkTransform,
/// NetworkPlayerController, NetworkMeleeAuthority) and spawns it, owned by that connection, at its
/// faction's hub spawn.
/// </summary>
public class ArenaHubSpawner : MonoBehaviour
{
    /// <summary>Spawns a player for every connected client that has none yet.</summary>
    public void SpawnMissingPlayers()
    {
        if (!InstanceFinder.IsServerStarted)
        {
            return;
        }

        foreach (NetworkConnection conn in new List<NetworkConnection>(InstanceFinder.ServerManager.Clients.Values))
        {
            if (!ConnectionHasPlayer(conn))
            {
                RespawnPlayerForConnection(conn, default);
            }
        }
    }

    public bool ConnectionHasPlayer(NetworkConnection conn)
    {
        return FindPlayer(conn) != null;
    }

    /// <summary>
    /// Puts the connection's player at its faction's hub spawn, spawning it first when it has none.
    /// A forced respawn that carries a return pose puts it at that pose instead.
    /// </summary>
    public void RespawnPlayerForConnection(NetworkConnection conn, ArenaNetworkScenes.RequestHubBroadcast msg)
    {
        if (!InstanceFinder.IsServerStarted || conn == null || !conn.IsActive)
        {
            return;
        }

        NetworkPlayerController player = FindPlayer(conn);
        bool spawn = player == null;
        if (spawn)
        {
            player = BuildPlayer();
        }

        bool returnPose = msg.ForceRespawn && msg.HasReturnPose;
        Vector3 pos;
        Quaternion rot;
        if (returnPose)
        {
            pos = new Vector3(msg.ReturnX, msg.ReturnY, msg.ReturnZ);
            rot = Quaternion.Euler(0f, msg.ReturnYaw, 0f);
        }
        else
        {
            HubBuilder hub = FindAnyObjectByType<HubBuilder>();
            hub?.EnsureReady();
            // A new player has the default faction until its client sends its appearance, which
            // moves it to its own faction's spawn.
            Transform point = hub != null ? hub.SpawnForFaction(player.Faction) : null;
            pos = point != null ? point.position : Vector3.zero;
            rot = point != null ? point.rotation : Quaternion.identity;
        }

        pos = GroundPlane.SnapPoseToGround(pos, 0.05f);
        if (spawn)
        {
            player.transform.SetPositionAndRotation(pos, rot);
            InstanceFinder.ServerManager.Spawn(player.gameObject, conn);
        }
        else
        {
            // The controller would undo a direct move while it is enabled.
            CharacterController cc = player.GetComponent<CharacterController>();
            if (cc != null)
            {
                cc.enabled = false;
            }

            player.transform.SetPositionAndRotation(pos, rot);
            Physics.SyncTransforms();
            if (cc != null)
            {
                cc.enabled = true;
            }

            player.GetComponent<NetworkPlayerMotor>()?.NotifySpawnedOnGround();
        }

        if (returnPose)
        {
            // The appearance the client sends next then leaves the player where it is.
            player.ServerMarkHubSpawnPlaced();
        }

        Debug.Log($"[ArenaNet] Speler voor client {conn.ClientId} op ({pos.x:0}, {pos.z:0}).");
    }

    private static NetworkPlayerController FindPlayer(NetworkConnection conn)
    {
        foreach (NetworkPlayerController p in FindObjectsByType<NetworkPlayerController>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            if (p != null && p.IsServerInitialized && p.Owner == conn)
            {
                return p;
            }
        }

        return null;
    }

    /// <summary>The player object as the prefab holds it; its controller adds the rest when it starts.</summary>
    private static NetworkPlayerController BuildPlayer()
    {
        GameObject go = new GameObject("NetPlayer");
        go.AddComponent<NetworkObject>();
        go.AddComponent<NetworkTransform>();
        NetworkPlayerController player = go.AddComponent<NetworkPlayerController>();
        go.AddComponent<NetworkMeleeAuthority>();
        return player;
    }
}
