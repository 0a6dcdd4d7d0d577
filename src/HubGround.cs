/*
 * Gets the hub ready for play by fixing up ground and prop collision in the loaded scene. Ensure
 * is the entry point: it applies prop-collision defaults with unit collision off, gets a walkable
 * surface from a HubBuilder or a fallback floor, then clears three kinds of scene colliders.
 * Physics.SyncTransforms runs last, so the new floor and the removed or disabled colliders are
 * seen by the next physics query. The three cleanup methods are public and each searches the whole
 * scene, inactive objects included.
 */
using UnityEngine;

/// <summary>TBC stranded-ship hub surface. Networked stand-off duels use soft ground snap — not this floor.</summary>
public static class HubGround
{
    public const string WalkFloorName = "WalkFloor";
    public const string WalkCollidersName = "_WalkColliders";

    public static void Ensure()
    {
        ArenaPropCollision.EnsureDefaults(); // cover / rocks — OK
        ArenaPropCollision.SetUnitCollisionEnabled(false); // multiplayer: NEVER trap duel pairs

        // A HubBuilder supplies the walkable surface itself; the invisible fallback box is only
        // built when no HubBuilder is in the scene.
        HubBuilder builder = Object.FindAnyObjectByType<HubBuilder>();
        if (builder != null) builder.EnsureWalkableGrass();
        else EnsureWalkFloorFallback();

        RemoveWalkColliderSpam();
        StripMeshyMeshColliders();
        DisableAllColosseumProxies(); // networked cluster path — nothing static to trap players
        Physics.SyncTransforms();
    }

    /// <summary>Safe multiplayer login: NO point-blank box trap under every blood elf.</summary>
    public static int DisableAllColosseumProxies()
    {
        int n = 0;
        // Only objects named exactly "_ColosseumProxy" match. All colliders below them are
        // collected, inactive children included.
        foreach (Transform t in Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            if (t == null || t.name != "_ColosseumProxy") continue;
            Collider[] cols = t.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < cols.Length; i++)
            {
                // Only colliders that were enabled are counted, so a second call returns 0 and
                // logs nothing.
                if (cols[i] == null || !cols[i].enabled) continue;
                cols[i].enabled = false;
                n++;
            }
        }

        if (n > 0) Debug.Log($"[HubGround] Disabled {n} colosseum proxy collider(s) for safe login.");
        return n;
    }

    public static int RemoveWalkColliderSpam()
    {
        int n = 0;
        foreach (Transform t in Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            // Every "_WalkColliders" object, active or inactive, is passed whole to
            // ArtLibrary.DestroyCompat along with its children.
            if (t == null || t.name != WalkCollidersName) continue;
            ArtLibrary.DestroyCompat(t.gameObject);
            n++;
        }

        if (n > 0) Debug.Log($"[HubGround] Removed {n} '{WalkCollidersName}' root(s) — was flooding PhysX (~173 boxes).");
        return n;
    }

    public static void StripMeshyMeshColliders()
    {
        int n = 0;
        foreach (MeshCollider mc in Object.FindObjectsByType<MeshCollider>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            if (mc == null) continue;
            // Walks from the collider's own transform up through each parent. A case-insensitive
            // match of "Meshy" or "Colosseum" anywhere in a name marks it. For example, a collider
            // on "Rock" under "Colosseum_Root" is removed.
            Transform walk = mc.transform;
            bool underMeshy = false;
            while (walk != null)
            {
                string nm = walk.name;
                if (nm.IndexOf("Meshy", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                    nm.IndexOf("Colosseum", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    underMeshy = true;
                    break;
                }
                walk = walk.parent;
            }
            if (!underMeshy) continue;
            ArtLibrary.DestroyCompat(mc);
            n++;
        }
        // Unlike the other cleanup methods, this one returns no count.
        if (n > 0) Debug.Log($"[HubGround] Stripped {n} Meshy MeshCollider(s) (proxy owns collision).");
    }

    private static void EnsureWalkFloorFallback()
    {
        // Quietly does nothing when "01_Ground" is not found, and also when a WalkFloor child is
        // already there, so repeated calls add no second floor.
        GameObject ground = GameObject.Find("01_Ground");
        if (ground == null) return;
        if (ground.transform.Find(WalkFloorName) != null) return;

        GameObject floor = GameObject.CreatePrimitive(PrimitiveType.Cube);
        floor.name = WalkFloorName;
        floor.transform.SetParent(ground.transform, false);
        floor.layer = 0;
        // The primitive cube comes with a renderer, a mesh filter and a BoxCollider. Removing the
        // first two leaves only invisible collision.
        MeshRenderer mr = floor.GetComponent<MeshRenderer>();
        if (mr != null) ArtLibrary.DestroyCompat(mr);
        MeshFilter mf = floor.GetComponent<MeshFilter>();
        if (mf != null) ArtLibrary.DestroyCompat(mf);

        floor.transform.localScale = Vector3.one;
        floor.transform.position = new Vector3(0f, -5f, 0f);
        BoxCollider bc = floor.GetComponent<BoxCollider>();
        // At unit scale the box reaches 5 above and 5 below its centre. Placed at y -5, its top is
        // at y 0 when the parent is unscaled, and it spans x and z from -250 to 250.
        bc.size = new Vector3(500f, 10f, 500f);
        bc.center = Vector3.zero;
        bc.enabled = true;
        bc.isTrigger = false;
    }
}
