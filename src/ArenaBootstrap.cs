using UnityEngine;

/// <summary>
/// Ensures Arena + ground exist even if no other components are placed (Play fix).
/// Add to any empty object.
/// </summary>
public class ArenaBootstrap : MonoBehaviour
{
    static bool _didRun;

    void Awake()
    {
        EnsureArena();
    }

    public static void ResetFlag()
    {
        _didRun = false;
    }

    public static void EnsureArena()
    {
        // The static flag makes this run once per domain, whichever instance or caller reaches it
        // first.
        if (_didRun) return;
        _didRun = true;
        CreateIfMissing();
    }

    public static void ForceCreateArena()
    {
        // Sets the flag without checking it, so creation still happens after an earlier run, while
        // later EnsureArena calls are still blocked.
        _didRun = true;
        CreateIfMissing();
    }

    static void CreateIfMissing()
    {
        // An existing builder in the scene always wins, so a hand-placed Arena is never
        // duplicated.
        if (FindAnyObjectByType<ArenaBuilder>() != null)
            return;

        var go = new GameObject("Arena");
        go.AddComponent<ArenaBuilder>();
        Debug.Log("ArenaBootstrap: created Arena + floor automatically.");
    }

    void OnDestroy()
    {
        // The flag is reset only outside Play, so edit-mode reloads can rebuild while a running
        // session keeps it set.
        if (!Application.isPlaying)
            _didRun = false;
    }
}
