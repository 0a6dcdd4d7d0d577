using UnityEngine;

/// <summary>
/// Server units: layer "Unit". Full Physics.IgnoreLayerCollision Unit×Unit so ghosts
/// never creep together.
/// </summary>
public static class UnitGhostCollision
{
    public const string LayerName = "Unit";

    private static bool _configured;

    public static int LayerIndex
    {
        get
        {
            int idx = LayerMask.NameToLayer(LayerName);
            if (idx >= 0)
                return idx;
            // Fallback when no layer is named "Unit": slot 6 is used if it is unnamed or already
            // "Unit", otherwise layer 0 (Default).
            if (LayerMask.LayerToName(6) == LayerName ||
                string.IsNullOrEmpty(LayerMask.LayerToName(6)))
                return 6;
            return 0;
        }
    }

    /// <summary>Call at game startup (runs even before first unit). Safe to call again later.</summary>
    public static void EnsureConfigured()
    {
        if (_configured)
            return;

        // Same slot-6 fallback as LayerIndex, but an occupied slot 6 aborts without setting
        // _configured, so later calls retry.
        int idx = LayerMask.NameToLayer(LayerName);
        if (idx < 0)
        {
            idx = 6;
            var existing = LayerMask.LayerToName(idx);
            if (!string.IsNullOrEmpty(existing))
            {
                Debug.LogWarning(
                    "UnitGhostCollision: layer 'Unit' missing — stop Play, let editor create it, then Play again.");
                return;
            }
        }

        // Ignoring collisions of the layer with itself stops units from pushing each other.
        Physics.IgnoreLayerCollision(idx, idx, true);
        ArenaPropCollision.EnsureDefaults();

        _configured = true;
    }

    /// <summary>Layer applied to server units. ClickVolume stays Default.</summary>
    public static void Apply(GameObject go)
    {
        if (go == null)
            return;
        EnsureConfigured();
        int layer = LayerIndex;
        SetLayerRecursive(go.transform, layer);
    }

    private static void SetLayerRecursive(Transform t, int layer)
    {
        // The ClickVolume subtree goes on Default (0) and its children are not visited, so
        // selection raycasts keep hitting it.
        if (t.name == "ClickVolume")
        {
            t.gameObject.layer = 0;
            return;
        }
        t.gameObject.layer = layer;
        for (int i = 0; i < t.childCount; i++)
            SetLayerRecursive(t.GetChild(i), layer);
    }

    public static int WorldCollisionMask
    {
        get
        {
            // The layer units are put on, slot 6 when no layer has the name; units left on Default
            // (0) give a mask of every layer.
            int unitLayer = LayerIndex;
            if (unitLayer <= 0)
                return ~0;
            return ~(1 << unitLayer);
        }
    }
}
