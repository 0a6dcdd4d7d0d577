/*
 * Runs the shared Hub scene on the server and routes clients into it. A client's
 * EnterHubNetworkedOrOffline switches its own scene and sends a RequestHubBroadcast, or a server
 * loads the hub for all connections. The server either spawns or respawns the requester through
 * ArenaHubSpawner or starts a single global FishNet load of "Hub". When that load ends, it moves
 * existing pawns onto spawn points, disables FishNet's PlayerSpawner and spawns missing players. A
 * queued flag, reset by load end and by the server starting, stops duplicate loads, and a
 * registered flag keeps subscriptions from being added twice.
 */
using FishNet;
using FishNet.Broadcast;
using FishNet.Component.Spawning;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Scened;
using FishNet.Transporting;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnitySceneManager = UnityEngine.SceneManagement.SceneManager;

/// <summary>
/// Authoritative persistent world: single FishNet GLOBAL "Hub" (no Menu scene for networked games).
/// Clients join into the same shared scene; players spawn at the Hub Spawn marker.
/// </summary>
public class ArenaNetworkScenes : MonoBehaviour
{
    /// <summary>
    /// Sent by a client to ask for the hub. The return pose fields are read only when both
    /// ForceRespawn and HasReturnPose are true.
    /// </summary>
    public struct RequestHubBroadcast : IBroadcast
    {
        public bool ForceRespawn;
        /// <summary>Optional return pose in the Hub.</summary>
        public bool HasReturnPose;
        public float ReturnX;
        public float ReturnY;
        public float ReturnZ;
        public float ReturnYaw;
    }

    /// <summary>
    /// Set when a global hub load is requested and cleared in OnLoadEnd or when the server starts.
    /// Requests that arrive in between do not start a second load.
    /// </summary>
    private bool _hubLoadQueued;
    /// <summary>
    /// TryRegister runs from both OnEnable and Start, so the NetworkManager can still be found
    /// after OnEnable. This flag keeps the handlers from being subscribed twice.
    /// </summary>
    private bool _registered;

    private void OnEnable()
    {
        TryRegister();
    }

    private void Start()
    {
        TryRegister();
    }

    private void OnDisable()
    {
        Unregister();
    }

    private void TryRegister()
    {
        if (_registered)
        {
            return;
        }

        NetworkManager nm = InstanceFinder.NetworkManager;
        if (nm == null)
        {
            return;
        }

        // requireAuthentication false lets connections that have not yet authenticated send the
        // request.
        nm.ServerManager.RegisterBroadcast<RequestHubBroadcast>(OnRequestHub, requireAuthentication: false);
        nm.ServerManager.OnServerConnectionState += OnServerState;

        if (nm.SceneManager != null)
        {
            nm.SceneManager.OnLoadEnd += OnLoadEnd;
        }

        _registered = true;
    }

    private void Unregister()
    {
        if (!_registered)
        {
            return;
        }

        NetworkManager nm = InstanceFinder.NetworkManager;
        if (nm != null)
        {
            nm.ServerManager.UnregisterBroadcast<RequestHubBroadcast>(OnRequestHub);
            nm.ServerManager.OnServerConnectionState -= OnServerState;
            if (nm.SceneManager != null)
            {
                nm.SceneManager.OnLoadEnd -= OnLoadEnd;
            }
        }

        _registered = false;
    }

    private void OnServerState(ServerConnectionStateArgs args)
    {
        if (args.ConnectionState == LocalConnectionState.Starting)
        {
            // Clears a flag that may have been left set by a load that never finished in an
            // earlier server session.
            _hubLoadQueued = false;
        }
    }

    private void OnRequestHub(NetworkConnection conn, RequestHubBroadcast msg, Channel channel)
    {
        Debug.Log($"[ArenaNet] Hub-request van client {conn.ClientId} forceRespawn={msg.ForceRespawn} returnPose={msg.HasReturnPose}");
        // When the hub is loaded and a spawner exists, a connection without a player is always
        // spawned, and a connection with a player is respawned only on ForceRespawn. When the hub
        // is not loaded, the request starts a global load, and OnLoadEnd then places everyone.
        if (IsHubLoadedLocally())
        {
            ArenaHubSpawner spawner = Object.FindAnyObjectByType<ArenaHubSpawner>();
            if (spawner != null)
            {
                if (spawner.ConnectionHasPlayer(conn))
                {
                    if (msg.ForceRespawn)
                    {
                        spawner.RespawnPlayerForConnection(conn, msg);
                    }
                }
                else
                {
                    spawner.RespawnPlayerForConnection(conn, msg);
                }
            }
            else if (msg.ForceRespawn)
            {
                // With no hub spawner present, only forced requests reposition the requesting
                // player, and they go through the fallback placement.
                TeleportPawnsToHubSpawns(msg, conn);
            }
        }
        else
        {
            LoadHubForEveryone();
        }
    }

    private void OnLoadEnd(SceneLoadEndEventArgs args)
    {
        // Cleared before the server check so any finished load releases the queue.
        _hubLoadQueued = false;
        if (!InstanceFinder.IsServerStarted)
        {
            return;
        }

        bool hubLoaded = false;
        if (args.LoadedScenes != null)
        {
            foreach (Scene s in args.LoadedScenes)
            {
                if (s.name == "Hub")
                {
                    hubLoaded = true;
                    break;
                }
            }
        }

        if (!hubLoaded)
        {
            return;
        }

        // The order matters: pawns that already exist are moved to spawns first, then FishNet's
        // PlayerSpawner is turned off, then the hub spawner creates pawns for connections that
        // lack one.
        TeleportPawnsToHubSpawns();
        RefreshPlayerSpawnerSpawns();

        ArenaHubSpawner hubSpawner = Object.FindAnyObjectByType<ArenaHubSpawner>();
        if (hubSpawner != null)
        {
            hubSpawner.SpawnMissingPlayers();
        }

        Debug.Log("[ArenaNet] Hub load klaar — spawn online spelers.");
    }

    /// <summary>Client enter-world: als server aktief, laad Hub (single source). Host/client stuurt request/load.</summary>
    public static void EnterHubNetworkedOrOffline()
    {
        // Appearance is pushed and the session instance is cleared before any scene change or
        // request, on every path including offline.
        NetworkPlayerController.TryPushLocalAppearance();
        GameSession.Ensure().ClearInstance();

        // The local scene switch happens first so the player sees the hub even when offline or
        // before the server answers; a server's hub comes from its global load alone.
        if (!InstanceFinder.IsServerStarted && UnitySceneManager.GetActiveScene().name != "Hub")
        {
            UnitySceneManager.LoadScene("Hub", LoadSceneMode.Single);
        }

        if (InstanceFinder.IsServerStarted)
        {
            // A server, including a host, loads the hub through FishNet for all connections rather
            // than through a local scene switch.
            ArenaNetworkScenes net = EnsureComponent();
            if (net != null)
            {
                net.LoadHubForEveryone();
            }
        }
        else if (InstanceFinder.IsClientStarted)
        {
            // ForceRespawn is false, so a client that already has a pawn keeps it where it is.
            InstanceFinder.ClientManager.Broadcast(new RequestHubBroadcast { ForceRespawn = false });
            Debug.Log("[ArenaNet] Client vroeg server om Hub/spawn…");
        }
    }

    private static ArenaNetworkScenes EnsureComponent()
    {
        ArenaNetworkScenes existing = Object.FindAnyObjectByType<ArenaNetworkScenes>();
        if (existing != null)
        {
            return existing;
        }

        if (InstanceFinder.NetworkManager == null)
        {
            return null;
        }

        // Prefers any instance already in the scene, then one on the NetworkManager's object, and
        // adds one there only as a last step. Returns null when there is no NetworkManager.
        return InstanceFinder.NetworkManager.gameObject.TryGetComponent(out ArenaNetworkScenes net)
            ? net : InstanceFinder.NetworkManager.gameObject.AddComponent<ArenaNetworkScenes>();
    }

    public void LoadHubForEveryone()
    {
        if (!InstanceFinder.IsServerStarted)
        {
            return;
        }

        // When the hub is already loaded, missing players are spawned and then every server pawn
        // is moved to a spawn, including pawns that were already placed.
        if (IsHubLoadedLocally())
        {
            Debug.Log("[ArenaNet] Hub al global — spawn missing players.");
            ArenaHubSpawner existing = Object.FindAnyObjectByType<ArenaHubSpawner>();
            if (existing != null)
            {
                existing.SpawnMissingPlayers();
            }
            TeleportPawnsToHubSpawns();
            return;
        }

        if (_hubLoadQueued)
        {
            Debug.Log("[ArenaNet] Hub-load staat al in de wachtrij.");
            return;
        }

        _hubLoadQueued = true;

        // ReplaceScenes None keeps the current scenes loaded alongside the hub. The empty
        // MovedNetworkObjects array carries no objects into it, and the hub becomes the active
        // scene.
        SceneLoadData sceneData = new SceneLoadData("Hub")
        {
            ReplaceScenes = ReplaceOption.None,
            MovedNetworkObjects = System.Array.Empty<FishNet.Object.NetworkObject>(),
            PreferredActiveScene = new PreferredScene(new SceneLookupData("Hub")),
            Options = new LoadOptions { AutomaticallyUnload = true }
        };

        Debug.Log("[ArenaNet] FishNet Global Hub-load…");
        InstanceFinder.SceneManager.LoadGlobalScenes(sceneData);
    }

    private static bool IsHubLoadedLocally()
    {
        Scene hub = UnitySceneManager.GetSceneByName("Hub");
        // GetSceneByName returns an invalid Scene when no scene by that name is loaded, so both
        // checks are needed.
        return hub.IsValid() && hub.isLoaded;
    }

    /// <summary>Fallback: plaats alle online spelers op NetSpawns / SpawnPoint (zonder PlayerSpawner).</summary>
    private static void TeleportPawnsToHubSpawns()
    {
        // default leaves ForceRespawn false, so the return pose is never used and every server
        // pawn is moved.
        TeleportPawnsToHubSpawns(default, null);
    }

    private static void TeleportPawnsToHubSpawns(RequestHubBroadcast msg, NetworkConnection conn)
    {
        HubBuilder fallbackHub = Object.FindAnyObjectByType<HubBuilder>();
        if (fallbackHub != null)
        {
            fallbackHub.EnsureReady();
        }

        NetworkPlayerController[] players = Object.FindObjectsByType<NetworkPlayerController>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        foreach (NetworkPlayerController p in players)
        {
            // A null conn means all pawns. Otherwise only the pawn owned by conn is moved. Pawns
            // that are not yet initialized on the server are skipped.
            if (p == null || !p.IsServerInitialized || p.gameObject == null || (conn != null && p.Owner != conn))
            {
                continue;
            }

            Vector3 pos;
            Quaternion rot;
            // The return pose is used only on a forced request with a pose, and only for the pawn
            // owned by the requesting client.
            if (msg.ForceRespawn && msg.HasReturnPose && p.Owner == conn)
            {
                pos = new Vector3(msg.ReturnX, msg.ReturnY, msg.ReturnZ);
                rot = Quaternion.Euler(0f, msg.ReturnYaw, 0f);
                p.ServerMarkHubSpawnPlaced();
            }
            else
            {
                Transform spawn = null;
                if (fallbackHub != null)
                {
                    spawn = fallbackHub.SpawnForFaction(p.Faction);
                }

                if (spawn == null)
                {
                    Transform[] spawns = FindHubSpawnTransforms();
                    if (spawns == null || spawns.Length == 0)
                    {
                        continue;
                    }

                    // Spread by client id, for example client 5 with 2 spawns takes index 5 % 2 =
                    // 1. If no spawn is found, the pawn is left where it is.
                    spawn = spawns[Mathf.Abs(p.Owner.ClientId) % spawns.Length];
                }

                pos = spawn.position;
                rot = spawn.rotation;
            }

            fallbackHub?.EnsureWalkableGrass();
            pos = GroundPlane.SnapPoseToGround(pos, 0.05f);

            // An enabled CharacterController holds its own position, so it is turned off during
            // the teleport. SyncTransforms pushes the new pose to physics before it is turned back
            // on.
            CharacterController cc = p.GetComponent<CharacterController>();
            if (cc != null)
            {
                cc.enabled = false;
            }

            p.transform.SetPositionAndRotation(pos, rot);
            Physics.SyncTransforms();

            if (cc != null)
            {
                cc.enabled = true;
            }

            p.GetComponent<NetworkPlayerMotor>()?.NotifySpawnedOnGround();
        }
    }

    private static Transform[] FindHubSpawnTransforms()
    {
        // GameObject.Find matches only active objects. The children are used in hierarchy order,
        // which the modulo pick above relies on.
        GameObject netParent = GameObject.Find("NetSpawns");
        if (netParent != null && netParent.transform.childCount > 0)
        {
            System.Collections.Generic.List<Transform> list = new System.Collections.Generic.List<Transform>();
            for (int i = 0; i < netParent.transform.childCount; i++)
            {
                list.Add(netParent.transform.GetChild(i));
            }

            return list.ToArray();
        }

        // Fallback bij oude saves / HubBuilder runtime
        HubBuilder hub = Object.FindAnyObjectByType<HubBuilder>();
        if (hub != null)
        {
            hub.EnsureReady();
            Transform dawn = hub.SpawnForFaction(FactionId.Dawn);
            Transform dusk = hub.SpawnForFaction(FactionId.Dusk);
            // The faction spawns are used only when both exist and are different transforms.
            // Otherwise the single SpawnPoint is used, and null means there is no spawn at all.
            if (dawn != null && dusk != null && dawn != dusk)
            {
                return new[] { dawn, dusk };
            }

            if (hub.SpawnPoint != null)
            {
                return new[] { hub.SpawnPoint };
            }
        }

        return null;
    }

    private static void RefreshPlayerSpawnerSpawns()
    {
        PlayerSpawner ps = Object.FindAnyObjectByType<PlayerSpawner>();
        // Only an enabled PlayerSpawner is turned off, so the message is logged only when the
        // state actually changes.
        if (ps != null && ps.enabled)
        {
            ps.enabled = false;
            Debug.Log("[ArenaNet] FishNet PlayerSpawner disabled (ArenaHubSpawner handles spawn).");
        }
    }

    public static bool IsOnline()
    {
        // True for a dedicated server, a client or a host.
        return InstanceFinder.IsServerStarted || InstanceFinder.IsClientStarted;
    }
}
