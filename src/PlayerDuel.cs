/*
 * Holds client-side duel state and two scene helpers. PlayerDuel is a static store for a pending
 * challenge, where client id −1 and an empty name mean none, plus countdown and forfeit readouts
 * and fixed timing and range constants. DuelZone instances register themselves in a static list
 * while enabled, and IsDuelAllowed checks positions against their collider bounds. DuelFlagMarker
 * builds a primitive flag after clearing the existing ones.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>PvP consent + countdown state.</summary>
public static class PlayerDuel
{
    public const float CountdownSeconds = 3f;
    public const float MaxRangeFromFlag = 50f;
    public const float OutOfBoundsGraceSeconds = 5f;
    public const float OutOfBoundsForfeitSeconds = 10f;

    public enum DuelState : byte { None, Countdown, Active }

    public static int PendingDuelFromClientId { get; set; } = -1;
    public static string PendingDuelFromName { get; set; } = "";
    public static float LocalForfeitSecondsLeft { get; set; }
    public static float LocalCountdownSecondsLeft { get; set; }

    public static void ClearPending()
    {
        // These are the same "none" values the properties start with.
        PendingDuelFromClientId = -1;
        PendingDuelFromName = "";
    }
}

/// <summary>Optional arena marker — duels allowed inside zones, or anywhere when no zones exist and the flag allows it.</summary>
public class DuelZone : MonoBehaviour
{
    /// <summary>If true, treat every position as valid duel ground (no zones needed).</summary>
    public static bool AllowAnywhereIfNoZones = true;

    private static readonly List<DuelZone> _zones = new List<DuelZone>();

    private void OnEnable() => _zones.Add(this);
    private void OnDisable() => _zones.Remove(this);

    public static bool IsDuelAllowed(Vector3 worldPos)
    {
        // With no enabled zones, the static flag decides for every position.
        if (_zones.Count == 0)
            return AllowAnywhereIfNoZones;

        for (int i = 0; i < _zones.Count; i++)
        {
            var z = _zones[i];
            if (z == null) continue;
            // The test uses the collider's axis-aligned bounds box, not its exact shape, and a
            // zone without a Collider matches nothing.
            var col = z.GetComponent<Collider>();
            if (col != null && col.bounds.Contains(worldPos))
                return true;
        }

        return false;
    }
}

/// <summary>Duel flag marker — only one at a time.</summary>
public class DuelFlagMarker : MonoBehaviour
{
    public static DuelFlagMarker Spawn(Vector3 worldPos)
    {
        // Existing markers are cleared before the new component is added, so only markers from
        // earlier calls are found and destroyed.
        ClearAll();

        var root = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        root.name = "DuelFlag";
        // Colliders are removed so the flag blocks neither movement nor casts. The cylinder
        // primitive is 2 units tall, so a y scale of 1.2 gives a half-height of 1.2, and the
        // raised centre puts the base at worldPos.
        Object.Destroy(root.GetComponent<Collider>());
        root.transform.position = worldPos + Vector3.up * 1.2f;
        root.transform.localScale = new Vector3(0.35f, 1.2f, 0.35f);
        var rend = root.GetComponent<Renderer>();
        if (rend != null)
            rend.material = ArtLibrary.LitMaterial(new Color(0.95f, 0.85f, 0.2f), null, 0.2f);

        var cloth = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Object.Destroy(cloth.GetComponent<Collider>());
        cloth.name = "FlagCloth";
        cloth.transform.SetParent(root.transform, false);
        // The cloth is parented without keeping its world pose, so its local position and size are
        // scaled by the pole's scale.
        cloth.transform.localPosition = new Vector3(0.55f, 0.6f, 0f);
        cloth.transform.localScale = new Vector3(0.9f, 0.7f, 0.05f);
        var clothRend = cloth.GetComponent<Renderer>();
        if (clothRend != null)
            clothRend.material = ArtLibrary.LitMaterial(new Color(0.9f, 0.15f, 0.12f), null, 0.2f);

        return root.AddComponent<DuelFlagMarker>();
    }

    public static void ClearAll()
    {
        // Inactive markers are excluded, so a disabled flag survives ClearAll.
        var flags = Object.FindObjectsByType<DuelFlagMarker>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        for (int i = 0; i < flags.Length; i++)
        {
            if (flags[i] != null)
                Object.Destroy(flags[i].gameObject);
        }
    }
}
