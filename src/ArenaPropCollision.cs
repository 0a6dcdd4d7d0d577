using UnityEngine;

/// <summary>
/// Arena decor uses its own layer so bodies can stand on ground (layer 6) while
/// the ghost unit layer ignores ArenaProp — no inverse IgnoreLayerCollision needed.
///
/// Prefer a dedicated layer named ArenaProp in Project Settings (slot 7 typical).
/// If no name exists, slot 7 is used at runtime.
/// </summary>
public static class ArenaPropCollision
{
    public const string LayerName = "ArenaProp";
    public const int PreferredIndex = 7;

    static bool _defaultsApplied;

    public static int LayerIndex
    {
        get
        {
            int idx = LayerMask.NameToLayer(LayerName);
            // Falls back to slot 7 when no layer has this name, so props always get a layer index
            // even in projects without one.
            return idx >= 0 ? idx : PreferredIndex;
        }
    }

    /// <summary>Ground standing uses static layer 6; ghosts ignore ArenaProp (recommended).</summary>
    public static void EnsureDefaults()
    {
        if (_defaultsApplied) return;
        int unit = LayerMask.NameToLayer("Unit");
        // The arena layer is the one props are put on, slot 7 when no layer has the name. The
        // ignore rule is applied only when the Unit layer exists; the flag stays unset, so a later
        // call retries.
        int arena = LayerIndex;
        if (unit < 0 || arena < 0) return;
        Physics.IgnoreLayerCollision(unit, arena, true);
        _defaultsApplied = true;
    }

    /// <summary>Toggle unit↔arena contacts (ghost player UDC).</summary>
    public static void SetUnitCollisionEnabled(bool enabled)
    {
        int unit = LayerMask.NameToLayer("Unit");
        int arena = LayerIndex;
        if (unit < 0 || arena < 0) return;
        // The Unit layer must be named, otherwise this does nothing; the argument is inverted
        // because IgnoreLayerCollision takes "ignore".
        Physics.IgnoreLayerCollision(unit, arena, !enabled);
    }

    public static void ApplyLayerRecursive(Transform root)
    {
        if (root == null) return;
        // Defaults are set up before the layer change, so ghost units ignore the props from the
        // moment they are retagged.
        EnsureDefaults();
        int layer = LayerIndex;
        SetLayerRecursive(root, layer);
    }

    static void SetLayerRecursive(Transform t, int layer)
    {
        t.gameObject.layer = layer;
        for (int i = 0; i < t.childCount; i++)
            SetLayerRecursive(t.GetChild(i), layer);
    }
}
