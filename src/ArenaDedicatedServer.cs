/*
 * Boots a headless dedicated server process: when the start mode resolves to "server", a one-shot
 * coroutine disables client presentation, starts the server through ArenaNetworkLauncher and waits
 * up to five seconds for it to come up. It then loads the Hub scene as a global scene unless Hub
 * is already active, strips presentation a second time, asks ArenaHubSpawner to spawn any missing
 * players, logs the address clients should use and caps the frame rate. The _booting flag ties
 * BeginBoot to the coroutine so that only one boot can run.
 */
using System.Collections;
using FishNet;
using FishNet.Managing.Scened;
using UnityEngine;

/// <summary>
/// Dedicated server boot when started with <c>-startmode server</c>.
/// Starts the server and loads the <b>Hub</b> scene globally.
/// </summary>
public class ArenaDedicatedServer : MonoBehaviour
{
    /// <summary>
    /// Set when a boot starts; it is cleared only on a failed boot, so after a successful boot
    /// every later BeginBoot call returns early.
    /// </summary>
    private bool _booting;

    public static bool IsDedicatedProcess =>
        ArenaNetworkConfig.ResolveStartMode() == "server";

    private void Start()
    {
        // A client or host process skips the boot here, but BeginBoot can still be called on it
        // directly.
        if (IsDedicatedProcess)
        {
            BeginBoot();
        }
    }

    public void BeginBoot()
    {
        if (_booting)
        {
            return;
        }

        _booting = true;
        StartCoroutine(BootRoutine());
    }

    /// <summary>
    /// Each failure path logs, clears _booting and stops, so BeginBoot can be retried.
    /// </summary>
    private IEnumerator BootRoutine()
    {
        Debug.Log("[ArenaNet] Dedicated server boot…");
        StripClientPresentation();

        // A launcher on this GameObject takes priority over any launcher found elsewhere in the
        // scene.
        ArenaNetworkLauncher launcher = TryGetComponent(out ArenaNetworkLauncher own)
                                        ? own : Object.FindAnyObjectByType<ArenaNetworkLauncher>();
        if (launcher == null)
        {
            Debug.LogError("[ArenaNet] Dedicated: geen ArenaNetworkLauncher.");
            _booting = false;
            yield break;
        }

        if (!InstanceFinder.IsServerStarted)
        {
            launcher.StartDedicatedServer();
        }

        float t = 0f;
        // Waits in unscaled time so a zero timeScale cannot stall the timeout; at 60 fps the limit
        // is about 300 frames.
        while (!InstanceFinder.IsServerStarted && t < 5f)
        {
            t += Time.unscaledDeltaTime;
            yield return null;
        }

        if (!InstanceFinder.IsServerStarted)
        {
            Debug.LogError("[ArenaNet] Dedicated: ServerManager startte niet.");
            _booting = false;
            yield break;
        }

        const string startScene = "Hub";
        // If Hub is already the active scene, nothing is loaded.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != startScene)
        {
            SceneLoadData load = new SceneLoadData(startScene)
            {
                ReplaceScenes = ReplaceOption.None,
                PreferredActiveScene = new PreferredScene(new SceneLookupData(startScene)),
                Options = new LoadOptions { AutomaticallyUnload = true }
            };
            Debug.Log($"[ArenaNet] Dedicated: laad {startScene} (global)…");
            InstanceFinder.SceneManager.LoadGlobalScenes(load);
        }

        // The second strip catches cameras and listeners that appeared after the first pass, such
        // as ones from the Hub load if it has finished within this half second.
        yield return new WaitForSecondsRealtime(0.5f);
        StripClientPresentation();

        ArenaHubSpawner spawner = TryGetComponent(out ArenaHubSpawner ownSpawner)
                                  ? ownSpawner : Object.FindAnyObjectByType<ArenaHubSpawner>();
        // If no spawner exists, this step is skipped.
        spawner?.SpawnMissingPlayers();

        ArenaNetworkConfig cfg = launcher.Config;
        Debug.Log($"[ArenaNet] Dedicated world ONLINE — clients Enter World → " +
                  $"{ArenaNetworkConfig.ResolveAddress(cfg)}:{ArenaNetworkConfig.ResolvePort(cfg)}");

        // Headless CPU — server typically has no display.
        Application.runInBackground = true;
        // With vsync off, targetFrameRate alone limits the server loop to 30 frames per second.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 30;
    }

    /// <summary>Dedicated disables cameras, audio listeners and character select.</summary>
    public static void StripClientPresentation()
    {
        // Inactive objects are included so that cameras enabled later are already switched off.
        Camera[] cams = Object.FindObjectsByType<Camera>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < cams.Length; i++)
        {
            Camera cam = cams[i];
            if (cam != null)
            {
                cam.enabled = false;
            }
        }

        AudioListener[] listeners = Object.FindObjectsByType<AudioListener>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < listeners.Length; i++)
        {
            AudioListener listener = listeners[i];
            if (listener != null)
            {
                listener.enabled = false;
            }
        }

        // Hide character select on headless.
        CharacterSelectController select = Object.FindAnyObjectByType<CharacterSelectController>();
        if (select != null)
        {
            select.enabled = false;
        }
    }
}
