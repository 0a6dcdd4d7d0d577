/*
 * Sets up the networking objects for this game object at startup and offers buttons to start or
 * stop a dedicated server, host or client. In Awake it adds the helper components it relies on,
 * finds a NetworkManager, pushes the configured port and client limit into the transport, and then
 * starts whatever mode ArenaNetworkConfig.ResolveStartMode returns. Each start method sets the
 * transport again before connecting and writes a status line that is logged and shown on the HUD.
 * The HUD stays hidden until F3 is pressed, and a static owner field lets only one instance draw
 * it.
 */
using FishNet;
using FishNet.Managing;
using FishNet.Transporting.Tugboat;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// FishNet debug HUD + start helpers (pair with Tugboat).
/// </summary>
public class ArenaNetworkLauncher : MonoBehaviour
{
    [SerializeField] private ArenaNetworkConfig config;
    [SerializeField] private bool showDebugHud = true;
    [SerializeField] private bool dontDestroyOnLoad = true;

    private NetworkManager _nm;
    /// <summary>
    /// Starts false, so the HUD is hidden even when showDebugHud is set; only F3 in Update turns it
    /// on.
    /// </summary>
    private bool _forceShowHud;
    private string _status = "Idle — Enter World joins Hub";
    /// <summary>
    /// The first instance to be enabled claims the HUD; while the claim is held, other instances
    /// draw nothing. When it is cleared, any instance may draw.
    /// </summary>
    private static ArenaNetworkLauncher _hudOwner;

    public ArenaNetworkConfig Config => config;

    private void Awake()
    {
        if (dontDestroyOnLoad)
        {
            DontDestroyOnLoad(gameObject);
        }

        // Runs before the NetworkManager lookup, so the demo canvas is removed even when setup
        // stops early below.
        StripFishNetDemoHud();

        if (GetComponent<ArenaNetworkScenes>() == null)
        {
            gameObject.AddComponent<ArenaNetworkScenes>();
        }

        if (GetComponent<ArenaWorldJoin>() == null)
        {
            gameObject.AddComponent<ArenaWorldJoin>();
        }

        if (GetComponent<ArenaHubSpawner>() == null)
        {
            gameObject.AddComponent<ArenaHubSpawner>();
        }

        if (GetComponent<ArenaDedicatedServer>() == null)
        {
            gameObject.AddComponent<ArenaDedicatedServer>();
        }

        // The lookup tries this object, then InstanceFinder, then a scene-wide search, in that
        // order. If all three fail, auto-start is skipped and the HUD buttons stay disabled.
        _nm = GetComponent<NetworkManager>();
        if (_nm == null)
        {
            _nm = InstanceFinder.NetworkManager;
        }

        if (_nm == null)
        {
            _nm = FindAnyObjectByType<NetworkManager>();
        }

        if (_nm == null)
        {
            _status = "Missing NetworkManager — run Arena → Setup FishNet NetworkManager";
            Debug.LogError($"[ArenaNet] {_status}");
            return;
        }

        ApplyTransportSettings();

        // Any value other than "server", "host" or "client" leaves networking idle until a button
        // or another caller starts it.
        string mode = ArenaNetworkConfig.ResolveStartMode();
        if (mode == "server")
        {
            _status = "Dedicated SERVER starting…";
            StartDedicatedServer();
        }
        else if (mode == "host")
        {
            StartHost();
        }
        else if (mode == "client")
        {
            StartClient();
        }
        else
        {
            _status = "Idle — Enter World joins dedicated server";
        }
    }

    private void Update()
    {
        var keyboard = Keyboard.current;
        if (keyboard != null && keyboard.f3Key.wasPressedThisFrame)
        {
            _forceShowHud = !_forceShowHud;
        }
    }

    private void ApplyTransportSettings()
    {
        if (_nm == null)
        {
            return;
        }

        ushort port = ArenaNetworkConfig.ResolvePort(config);
        Tugboat asTugboat = _nm.TransportManager.Transport as Tugboat;
        if (asTugboat != null)
        {
            // The client limit is never set below 4: maxClients 2 becomes 4, and 16 stays 16.
            // Without a config, only the port is set.
            asTugboat.SetPort(port);
            if (config != null)
            {
                asTugboat.SetMaximumClients(Mathf.Max(4, config.maxClients));
            }
        }
        else
        {
            // A transport that is not Tugboat gets only the port, through the generic transport
            // API.
            _nm.TransportManager.Transport.SetPort(port);
        }
    }

    public void StartDedicatedServer()
    {
        if (_nm == null)
        {
            return;
        }

        ApplyTransportSettings();
        _nm.ServerManager.StartConnection();
        _status = $"Dedicated SERVER on port {ArenaNetworkConfig.ResolvePort(config)}";
        Debug.Log($"[ArenaNet] {_status}");

        // Reuses the ArenaDedicatedServer added in Awake, or adds one if it has been removed
        // since. BeginBoot runs only when IsDedicatedProcess is false.
        var boot = TryGetComponent(out ArenaDedicatedServer server) ? server : gameObject.AddComponent<ArenaDedicatedServer>();
        if (!ArenaDedicatedServer.IsDedicatedProcess)
        {
            boot.BeginBoot();
        }
    }

    public void StartHost()
    {
        if (_nm == null)
        {
            return;
        }

        ApplyTransportSettings();
        _nm.ServerManager.StartConnection();
        _nm.ClientManager.StartConnection();
        _status = $"HOST (world) port {ArenaNetworkConfig.ResolvePort(config)}";
        Debug.Log($"[ArenaNet] {_status}");
    }

    public void StartClient()
    {
        if (_nm == null)
        {
            return;
        }

        // When this process is already a pure client, it does not reconnect. It only asks the
        // server again for the hub, which is what the HUD's "re-join Hub" button does.
        if (InstanceFinder.IsClientStarted && !InstanceFinder.IsServerStarted)
        {
            _status = "Al verbonden als CLIENT — Enter World / wacht op spawn";
            Debug.Log($"[ArenaNet] {_status}");
            ArenaNetworkScenes.EnterHubNetworkedOrOffline();
            return;
        }

        ApplyTransportSettings();
        string address = ArenaNetworkConfig.ResolveAddress(config);
        ushort port = ArenaNetworkConfig.ResolvePort(config);
        // The address and port are set just before StartConnection so the client uses the current
        // resolved values.
        _nm.TransportManager.Transport.SetClientAddress(address);
        _nm.TransportManager.Transport.SetPort(port);
        _nm.ClientManager.StartConnection();
        _status = $"CLIENT → {address}:{port}";
        Debug.Log($"[ArenaNet] {_status}");
    }

    public void StopAll()
    {
        if (_nm == null)
        {
            return;
        }

        // The client is stopped before the server, so in host mode both halves stop. Each one is
        // stopped only if it is running.
        if (InstanceFinder.IsClientStarted)
        {
            _nm.ClientManager.StopConnection();
        }

        if (InstanceFinder.IsServerStarted)
        {
            _nm.ServerManager.StopConnection(true);
        }

        _status = "Stopped";
    }

    /// <summary>Built-in demo OnGUI/HUD weghalen — we gebruiken alleen eigen Debug Net paneel.</summary>
    public static void StripFishNetDemoHud()
    {
        // The search includes inactive objects, so a disabled demo canvas is also removed. Every
        // Transform named exactly "NetworkHudCanvas" is handled.
        var all = Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < all.Length; i++)
        {
            Transform t = all[i];
            if (t == null || t.name != "NetworkHudCanvas")
            {
                continue;
            }

            // Destroy only takes effect at the end of the frame, so the object is deactivated
            // first to stop it showing right away.
            t.gameObject.SetActive(false);
            Object.Destroy(t.gameObject);
        }
    }

    private void OnEnable()
    {
        if (_hudOwner == null)
        {
            _hudOwner = this;
        }
    }

    private void OnDisable()
    {
        if (_hudOwner == this)
        {
            _hudOwner = null;
        }
    }

    private bool ShouldDrawHud()
    {
        if (!showDebugHud)
        {
            return false;
        }

        // Drawing needs the inspector flag, HUD ownership (or no owner at all) and the F3 toggle.
        if (_hudOwner != null && _hudOwner != this)
        {
            return false;
        }

        return _forceShowHud;
    }

    private void OnGUI()
    {
        if (!ShouldDrawHud())
        {
            return;
        }

        const float w = 250f;
        const float h = 240f;
        // The panel sits 16 px from the top-right corner. On a 1920-wide screen its left edge is
        // 1920 - 250 - 16 = 1654.
        Rect box = new Rect(Screen.width - w - 16f, 16f, w, h);

        Color oldBg = GUI.color;
        GUI.color = new Color(0.95f, 0.95f, 0.9f, 1f);
        GUI.DrawTexture(box, GuiUtil.White);
        GUI.color = new Color(0.15f, 0.15f, 0.12f, 1f);
        GUI.DrawTexture(new Rect(box.x, box.y, box.width, 3f), GuiUtil.White);
        // The tint is restored before the labels are drawn so the text is not tinted.
        GUI.color = oldBg;

        GUIStyle title = new GUIStyle(GUI.skin.label)
        {
            fontSize = 14,
            fontStyle = FontStyle.Bold,
            alignment = TextAnchor.MiddleCenter,
            normal = { textColor = Color.black }
        };
        GUIStyle label = new GUIStyle(GUI.skin.label)
        {
            fontSize = 12,
            fontStyle = FontStyle.Bold,
            alignment = TextAnchor.MiddleCenter,
            wordWrap = true,
            normal = { textColor = new Color(0.1f, 0.1f, 0.1f, 1f) }
        };
        GUIStyle small = new GUIStyle(GUI.skin.label)
        {
            fontSize = 11,
            alignment = TextAnchor.MiddleCenter,
            normal = { textColor = new Color(0.25f, 0.25f, 0.25f, 1f) }
        };
        GUIStyle button = new GUIStyle(GUI.skin.button)
        {
            fontSize = 12,
            fontStyle = FontStyle.Bold,
            normal = { textColor = Color.black },
            hover = { textColor = Color.black },
            active = { textColor = Color.black }
        };

        float pad = 12f;
        float innerX = box.x + pad;
        float innerW = box.width - pad * 2f;
        // Rows stack from 8 px below the top: a 22 px title, a 38 px status row, then five
        // buttons, each 26 px tall with a 30 px step. That puts the address row at 8+22+38+150 =
        // 218, and with its 18 px height it ends at 236, inside the 240 px box.
        float y = box.y + 8f;

        GUI.Label(new Rect(innerX, y, innerW, 20f), "Debug Net (F3 = close)", title);
        y += 22f;

        GUI.Label(new Rect(innerX, y, innerW, 36f), _status, label);
        y += 38f;

        bool serverUp = InstanceFinder.IsServerStarted;
        bool clientUp = InstanceFinder.IsClientStarted;
        bool connected = serverUp || clientUp;

        Color prevButtonBg = GUI.backgroundColor;

        // The Dedicated Server and Debug Host buttons can be clicked only when a NetworkManager
        // exists and neither a server nor a client is running.
        GUI.enabled = _nm != null && !connected;
        GUI.backgroundColor = new Color(0.7f, 0.82f, 1f, 1f);
        if (GUI.Button(new Rect(innerX, y, innerW, 26f), "Dedicated Server", button))
        {
            StartDedicatedServer();
        }
        y += 30f;

        GUI.backgroundColor = new Color(0.55f, 0.55f, 0.55f, 1f);
        if (GUI.Button(new Rect(innerX, y, innerW, 26f), "Debug Host (niet normaal)", button))
        {
            StartHost();
        }
        y += 30f;

        // Client stays clickable while this process is a client without a server. The click then
        // goes to the re-join path in StartClient.
        GUI.enabled = _nm != null && (!connected || (clientUp && !serverUp));
        GUI.backgroundColor = new Color(1f, 0.88f, 0.4f, 1f);
        if (GUI.Button(new Rect(innerX, y, innerW, 26f), clientUp && !serverUp ? "Client (re-join Hub)" : "Client", button))
        {
            StartClient();
        }
        y += 30f;

        // Stop is clickable only while a server or a client is running.
        GUI.enabled = _nm != null && connected;
        GUI.backgroundColor = new Color(1f, 0.5f, 0.5f, 1f);
        if (GUI.Button(new Rect(innerX, y, innerW, 26f), "Stop", button))
        {
            StopAll();
        }
        y += 30f;

        // GUI.enabled stays true from here on, so later GUI code is not left disabled.
        GUI.enabled = true;
        GUI.backgroundColor = new Color(0.55f, 0.9f, 0.6f, 1f);
        if (GUI.Button(new Rect(innerX, y, innerW, 26f), "Select My Player", button))
        {
            SelectLocalPlayerInHierarchy();
        }
        y += 30f;

        GUI.backgroundColor = prevButtonBg;

        string line = $"{ArenaNetworkConfig.ResolveAddress(config)}:{ArenaNetworkConfig.ResolvePort(config)}";
        GUI.Label(new Rect(innerX, y, innerW, 18f), line, small);
    }

    private static void SelectLocalPlayerInHierarchy()
    {
        NetworkPlayerController[] players = Object.FindObjectsByType<NetworkPlayerController>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        foreach (NetworkPlayerController p in players)
        {
            if (p == null || !p.IsOwner)
            {
                continue;
            }

            // Passing the game object as log context lets the console entry point to the player in
            // the editor. Only the first owned player found is reported.
            Debug.Log($"[ArenaNet] Local player: '{p.name}'", p.gameObject);
            return;
        }

        Debug.LogWarning("[ArenaNet] Geen lokale NetworkPlayer gevonden (nog niet gespawnd?).");
    }
}
