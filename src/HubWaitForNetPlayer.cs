/*
 * After the Hub scene loads, asks the server for a Hub player and waits until an owned
 * NetworkPlayerController exists. Every frame it removes local factory players; once an owned
 * controller appears it binds the camera, posts the spawn location to chat and disables itself.
 * While no networked player exists at all, the request is resent at most every 2.5 seconds. After
 * 10 seconds without an owned player it asks HubBootstrap for an offline body. Disabling the
 * component also hides the "Connecting" label.
 */
using FishNet;
using FishNet.Object;
using UnityEngine;

/// <summary>
/// Wacht op NetworkPlayer nadat Hub-scene geladen is (client FishNet spawn).
/// </summary>
public class HubWaitForNetPlayer : MonoBehaviour
{
    /// <summary>
    /// Measured in unscaled seconds since the component was enabled.
    /// </summary>
    const float OfflineFallbackSeconds = 10f;

    float _elapsed;
    /// <summary>
    /// Starting far in the past means the retry throttle never blocks the first retry if the
    /// enable-time request was skipped.
    /// </summary>
    float _askedAt = -999f;
    bool _fallbackSpawned;

    void OnEnable()
    {
        // Reset on every enable, so a re-enabled component waits the full timeout again.
        _elapsed = 0f;
        _fallbackSpawned = false;
        HubBootstrap.DestroyLocalFactoryPlayers();
        AskSpawn("HubWait enable");
    }

    void Update()
    {
        _elapsed += Time.unscaledDeltaTime;
        // Runs every frame, not only on enable, so factory players created later are removed too.
        HubBootstrap.DestroyLocalFactoryPlayers();

        foreach (var p in FindObjectsByType<NetworkPlayerController>(FindObjectsSortMode.None))
        {
            if (p != null && p.IsOwner)
            {
                HubBootstrap.DestroyLocalFactoryPlayers();
                HubBootstrap.BindCameraToOwnerOrLocal();
                AnnounceSpawn(p);
                enabled = false;
                return;
            }
        }

        bool anyPlayer = false;
        foreach (var p in FindObjectsByType<NetworkPlayerController>(FindObjectsSortMode.None))
        {
            if (p != null)
            {
                anyPlayer = true;
                break;
            }
        }

        // Example: 0.4 s after enable, with no controller present, the last ask over 2.5 s ago and
        // the client started, the request is sent again.
        if (!anyPlayer && _elapsed > 0.4f && Time.unscaledTime - _askedAt > 2.5f
            && InstanceFinder.IsClientStarted)
            AskSpawn("retry");

        if (!_fallbackSpawned && _elapsed >= OfflineFallbackSeconds)
        {
            bool ownerExists = false;
            foreach (var p in FindObjectsByType<NetworkPlayerController>(FindObjectsSortMode.None))
            {
                if (p != null && p.IsOwner)
                {
                    ownerExists = true;
                    break;
                }
            }
            if (ownerExists)
            {
                enabled = false;
                return;
            }
            // Set before spawning so the fallback happens at most once per enable.
            _fallbackSpawned = true;
            var boot = FindAnyObjectByType<HubBootstrap>();
            if (boot != null)
            {
                Debug.LogWarning("[ArenaNet] Geen NetworkPlayer na timeout — offline Hub-body.");
                boot.SpawnOfflineFallback();
            }
            // Disabled even when no HubBootstrap is found, so waiting stops either way.
            enabled = false;
        }
    }

    static void AnnounceSpawn(NetworkPlayerController p)
    {
        var session = GameSession.Ensure();
        // The chat message names the hub by faction: Dusk gets the east hold, any other faction
        // the west keep.
        bool dusk = session.Faction == FactionId.Dusk;
        string hubName = dusk ? "Dusk Hold (oost)" : "Dawn Keep (west)";
        var pos = p.transform.position;
        PlayerChat.AddLocalSystem($"Je bent in {hubName} · spawn ({pos.x:0}, {pos.z:0}).");
    }

    void AskSpawn(string reason)
    {
        if (!InstanceFinder.IsClientStarted)
            return;
        _askedAt = Time.unscaledTime;
        var session = GameSession.Ensure();
        // The pending flag is read and cleared, so only the first request after it was set asks
        // for a forced respawn; later retries send false.
        bool forceRespawn = session.PendingHubForceRespawn;
        session.PendingHubForceRespawn = false;
        if (forceRespawn)
            session.RefreshHubSpawnFromActiveCharacter();
        // Coordinates and yaw are always copied from the session; HasReturnPose is only true with
        // a forced respawn and a stored override.
        var req = new ArenaNetworkScenes.RequestHubBroadcast
        {
            ForceRespawn = forceRespawn,
            HasReturnPose = forceRespawn && session.HasHubSpawnOverride,
            ReturnX = session.HubSpawnOverride.x,
            ReturnY = session.HubSpawnOverride.y,
            ReturnZ = session.HubSpawnOverride.z,
            ReturnYaw = session.HubSpawnYaw,
        };
        InstanceFinder.ClientManager.Broadcast(req);
        Debug.Log($"[ArenaNet] Hub/spawn gevraagd ({reason}, forceRespawn={forceRespawn}, " +
                  $"return={req.HasReturnPose} @ {session.HubSpawnOverride}).");
    }

    void OnGUI()
    {
        // The label shows only while the component is still waiting.
        if (!enabled)
            return;
        GuiUtil.LabelOutlined(
            new Rect(Screen.width * 0.5f - 220f, Screen.height * 0.4f, 440f, 40f),
            "Connecting to Hub world…", 18, TextAnchor.MiddleCenter, Color.white, Color.black);
    }
}
