/*
 * Keeps a static list of enabled faction safe zones. It answers whether a world point lies inside
 * any zone, or inside one owned by a given faction, by testing the axis-aligned bounds of each
 * zone's collider. Create builds the trigger box and its faction.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Faction-only safe interior (e.g. Human Hearthglen).</summary>
public class HubSafeZone : MonoBehaviour
{
    [SerializeField] private FactionId faction;
    public FactionId Faction => faction;

    private static readonly List<HubSafeZone> Zones = new();

    private void OnEnable() { Zones.Add(this); }
    private void OnDisable() { Zones.Remove(this); }

    public static bool IsInsideAny(Vector3 worldPos)
    {
        for (int i = 0; i < Zones.Count; i++)
        {
            HubSafeZone z = Zones[i];
            if (z == null) continue;
            Collider col = z.GetComponent<Collider>();
            if (col != null && col.bounds.Contains(worldPos)) return true;
        }
        return false;
    }

    /// <summary>
    /// Same test as IsInsideAny, but zones owned by another faction are skipped. A point inside
    /// only another faction's zone returns false.
    /// </summary>
    public static bool IsInsideFaction(Vector3 worldPos, FactionId faction)
    {
        for (int i = 0; i < Zones.Count; i++)
        {
            HubSafeZone z = Zones[i];
            if (z == null || z.faction != faction) continue;
            Collider col = z.GetComponent<Collider>();
            if (col != null && col.bounds.Contains(worldPos)) return true;
        }
        return false;
    }

    public static HubSafeZone Create(Transform parent, FactionId faction, Vector3 center, Vector3 size)
    {
        GameObject go = new GameObject("SafeZone_" + FactionRules.DisplayName(faction));
        go.transform.SetParent(parent, false);
        go.transform.position = center;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = size;
        // OnEnable has already put the new zone in the list with the default faction. Because the
        // list holds the component itself, setting the faction on the next line is still seen by
        // later queries.
        HubSafeZone z = go.AddComponent<HubSafeZone>();
        z.faction = faction;
        return z;
    }
}
