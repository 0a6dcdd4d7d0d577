/*
 * Gets a non-dedicated game process connected as a pure client to the dedicated FishNet server
 * before the Hub scene loads. EnterWorldMultiplayer finds or adds this component on the
 * NetworkManager's object, or loads the Hub offline when there is no NetworkManager.
 * BeginEnterWorldAsClient then stops any local server and starts a coroutine that keeps retrying
 * the client connection. Success is seen either by the coroutine polling IsFullyConnectedClient or
 * by the connection-state event, and both paths end in ProceedToHub, which _entering lets run once
 * per attempt. _status feeds the on-screen box and the Status property.
 */
using FishNet;
using FishNet.Managing;
using FishNet.Transporting;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Maakt client → dedicated FishNet-verbinding vóór Hub/Arena wordt geladen.
/// Alleen <c>CLIENT</c> (niet host), server authority blijft op FishNet-IP.
/// </summary>
public class ArenaWorldJoin : MonoBehaviour
{
    /// <summary>
    /// Seconds each attempt gets before the client is restarted; with MaxWaitSeconds at 60 this
    /// allows roughly 30 attempts.
    /// </summary>
    const float RetryInterval = 2f;
    const float MaxWaitSeconds = 60f;

    /// <summary>
    /// Set from BeginEnterWorldAsClient until success or give-up; clearing it ends both coroutine
    /// loops and turns later ProceedToHub calls into no-ops.
    /// </summary>
    bool _entering;
    string _status = "";
    Coroutine _connectCo;
    ArenaNetworkLauncher _launcher;

    public string Status => _status;

    public static ArenaWorldJoin Ensure()
    {
        var nm = InstanceFinder.NetworkManager;
        if (nm == null)
            ArenaNetworkBootstrap.EnsureNow();

        // Re-read because EnsureNow may have just created the NetworkManager; null is returned
        // only if there still is none.
        nm = InstanceFinder.NetworkManager;
        if (nm == null)
            return null;

        // Reusing an existing component means repeated calls share one instance and its join
        // state.
        var join = nm.GetComponent<ArenaWorldJoin>();
        if (join == null)
            join = nm.gameObject.AddComponent<ArenaWorldJoin>();
        return join;
    }

    public static void EnterWorldMultiplayer()
    {
        // A dedicated server process never joins as a client.
        if (ArenaDedicatedServer.IsDedicatedProcess)
            return;
        var join = Ensure();
        if (join == null)
        {
            Debug.LogWarning("[ArenaNet] Geen NetworkManager — offline Hub.");
            SceneManager.LoadScene("Hub");
            return;
        }
        join.BeginEnterWorldAsClient();
    }

    void OnEnable()
    {
        var nm = InstanceFinder.NetworkManager;
        // Subscribing here lets OnClientConnectionState finish the join as soon as FishNet reports
        // the client started, without waiting for the next poll.
        if (nm != null)
            nm.ClientManager.OnClientConnectionState += OnClientConnectionState;
    }

    void OnDisable()
    {
        var nm = InstanceFinder.NetworkManager;
        if (nm != null)
            nm.ClientManager.OnClientConnectionState -= OnClientConnectionState;
        if (_connectCo != null)
            StopCoroutine(_connectCo);
    }

    void BeginEnterWorldAsClient()
    {
        // A second call while a join is underway is ignored.
        if (_entering)
            return;
        _entering = true;

        // Host/server op deze process is geen game client — stop en join dedicated.
        if (IsFullyConnectedClient())
        {
            // Already a pure client with an active connection, so skip connecting and go straight
            // to the Hub.
            ProceedToHub();
            return;
        }

        _launcher = TryGetComponent(out ArenaNetworkLauncher launcher)
                    ? launcher : FindAnyObjectByType<ArenaNetworkLauncher>();
        if (_launcher == null)
        {
            Debug.LogError("[ArenaNet] ArenaNetworkLauncher missing.");
            // Clearing the flag lets a later call try again.
            _entering = false;
            _status = "NetworkManager ontbreekt";
            return;
        }

        if (InstanceFinder.IsServerStarted)
        {
            Debug.LogWarning("[ArenaNet] Stop lokale Host — game client moet Dedicated joinen.");
            // A server in this process makes IsFullyConnectedClient return false, so the join
            // could never succeed while it runs.
            _launcher.StopAll();
        }

        if (_connectCo != null)
            StopCoroutine(_connectCo);
        _connectCo = StartCoroutine(ConnectClientLoop());
    }

    System.Collections.IEnumerator ConnectClientLoop()
    {
        var addr = ArenaNetworkConfig.ResolveAddress(_launcher.Config);
        var port = ArenaNetworkConfig.ResolvePort(_launcher.Config);
        float elapsed = 0f;
        int attempt = 0;

        // elapsed only grows inside the inner wait loop, so the 60-second budget counts waiting
        // time across all attempts.
        while (_entering && elapsed < MaxWaitSeconds)
        {
            attempt++;
            _status = $"Connecting to dedicated {addr}:{port} (try {attempt})…";
            Debug.Log($"[ArenaNet] {_status}");

            // Any client still running is stopped and one frame passes before StartClient, so each
            // try begins from a stopped state.
            if (InstanceFinder.IsClientStarted)
                _launcher.StopAll();
            yield return null;
            _launcher.StartClient();

            float slice = 0f;
            // Polls every frame for up to RetryInterval; unscaled time keeps the timer running
            // even when timeScale is 0.
            while (slice < RetryInterval && _entering)
            {
                if (IsFullyConnectedClient())
                {
                    _status = $"CLIENT → {addr}:{port}";
                    ProceedToHub();
                    yield break;
                }
                slice += Time.unscaledDeltaTime;
                elapsed += Time.unscaledDeltaTime;
                yield return null;
            }
        }

        // Timeout path: the message stays readable through Status, but the OnGUI box hides because
        // _entering is now false.
        _entering = false;
        _status = $"Dedicated server niet bereikbaar ({addr}:{port}). Start de server eerst.";
        Debug.LogError($"[ArenaNet] {_status}");
    }

    /// <summary>
    /// True only for a pure client, meaning the client is started, no server runs here, and the
    /// connection is active; a host with both started returns false.
    /// </summary>
    static bool IsFullyConnectedClient()
    {
        if (!InstanceFinder.IsClientStarted)
            return false;
        if (InstanceFinder.IsServerStarted)
            return false;
        var conn = InstanceFinder.ClientManager.Connection;
        return conn != null && conn.IsActive;
    }

    void OnClientConnectionState(ClientConnectionStateArgs args)
    {
        if (!_entering)
            return;
        // Started alone is not enough; the same pure-client check as the poll must also pass.
        if (args.ConnectionState == LocalConnectionState.Started && IsFullyConnectedClient())
            ProceedToHub();
    }

    void ProceedToHub()
    {
        // Both the event and the coroutine can call this, and this guard makes only the first one
        // load the Hub.
        if (!_entering)
            return;
        _entering = false;
        if (_connectCo != null)
        {
            StopCoroutine(_connectCo);
            _connectCo = null;
        }
        Debug.Log("[ArenaNet] Client connected to dedicated — laad Hub…");
        _status = "";
        ArenaNetworkScenes.EnterHubNetworkedOrOffline();
    }

    void OnGUI()
    {
        if (!_entering || string.IsNullOrEmpty(_status))
            return;
        // The box is only drawn outside the Hub and Arena scenes.
        if (SceneFlow.IsHub || SceneFlow.IsArena)
            return;

        var style = new GUIStyle(GUI.skin.box)
        {
            fontSize = 14,
            fontStyle = FontStyle.Bold,
            alignment = TextAnchor.MiddleCenter,
            wordWrap = true,
            normal = { textColor = Color.white },
        };
        // A 520×48 box, centered horizontally and placed 84 px above the bottom edge.
        GUI.Box(new Rect(Screen.width * 0.5f - 260f, Screen.height - 84f, 520f, 48f), _status, style);
    }
}
