/*
 * Keeps a static list of the enabled PvP trigger zones. IsInside reports whether a world point
 * falls within the world-space axis-aligned bounds of any zone's collider. Create builds a trigger
 * box at a world centre under a parent.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Central No-Man's-Land trigger.</summary>
public class HubPvpZone : MonoBehaviour
{
    private static readonly List<HubPvpZone> Zones = new();

    private void OnEnable() { Zones.Add(this); }
    private void OnDisable() { Zones.Remove(this); }

    /// <summary>
    /// Uses Collider.bounds, which is axis-aligned, so a rotated box counts a larger area than its
    /// own shape.
    /// </summary>
    public static bool IsInside(Vector3 worldPos)
    {
        for (int i = 0; i < Zones.Count; i++)
        {
            HubPvpZone z = Zones[i];
            if (z == null) continue;
            Collider col = z.GetComponent<Collider>();
            if (col != null && col.bounds.Contains(worldPos)) return true;
        }
        return false;
    }

    public static HubPvpZone Create(Transform parent, Vector3 center, Vector3 size)
    {
        GameObject go = new GameObject("NoMansLand_PvP");
        go.transform.SetParent(parent, false);
        go.transform.position = center;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = size;
        return go.AddComponent<HubPvpZone>();
    }
}
