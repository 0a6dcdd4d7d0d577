/*
 * Keeps one static list of per-unit damage and healing totals, which lasts until Clear is called.
 * Snapshot first pulls the latest totals from every CombatStatsTracker in the scene through
 * Upsert. It then returns a sorted copy: allies first, then the local player before others on the
 * same side, then names in ordinal order.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Per-round damage/healing rows; refreshed from combat stat trackers on snapshot.</summary>
public static class RoundCombatLog
{
    public struct Entry
    {
        public string name;
        public bool ally;
        public bool isYou;
        public float damage;
        public float healing;
        public long entityId;
    }

    /// <summary>
    /// Holds one row per entity id; the list is shared by all callers because the class is static.
    /// </summary>
    private static readonly List<Entry> _entries = new List<Entry>();

    public static void Clear()
    {
        _entries.Clear();
    }

    /// <summary>
    /// The values overwrite the row's damage and healing instead of adding to them, so repeated
    /// calls with the same totals do not double count.
    /// </summary>
    public static void Upsert(GameObject go, float damage, float healing)
    {
        if (go == null) return;
        var tm = go.GetComponent<TeamMember>();
        if (tm == null) return;

        long id = GetStableId(go);
        // The local player is recognised by having a PlayerMove, and its row uses the session's
        // character name when one is set.
        bool isSelf = go.GetComponent<PlayerMove>() != null;
        string name = !string.IsNullOrEmpty(tm.displayName) ? tm.displayName : go.name;
        var session = GameSession.Instance;
        if (isSelf && session != null && !string.IsNullOrEmpty(session.CharacterName))
            name = session.CharacterName;

        for (int i = 0; i < _entries.Count; i++)
        {
            // On a match only the name and totals are refreshed; ally and isYou keep the values
            // they had when the row was added.
            if (_entries[i].entityId != id) continue;
            var e = _entries[i];
            e.damage = damage;
            e.healing = healing;
            e.name = name;
            _entries[i] = e;
            return;
        }

        _entries.Add(new Entry
        {
            entityId = id,
            name = name,
            ally = tm.IsAlly,
            isYou = isSelf,
            damage = damage,
            healing = healing
        });
    }

    public static IReadOnlyList<Entry> Snapshot()
    {
        // Rows for units whose tracker no longer exists stay in the list with their last totals.
        var trackers = Object.FindObjectsByType<CombatStatsTracker>(FindObjectsSortMode.None);
        for (int i = 0; i < trackers.Length; i++)
        {
            var t = trackers[i];
            if (t == null) continue;
            Upsert(t.gameObject, t.DamageDealt, t.HealingDone);
        }

        // Sorting a copy leaves _entries in insertion order, and callers never hold the stored
        // list itself.
        var sorted = new List<Entry>(_entries);
        sorted.Sort((a, b) =>
        {
            if (a.ally != b.ally)
                return a.ally ? -1 : 1;
            if (a.isYou != b.isYou)
                return a.isYou ? -1 : 1;
            return string.CompareOrdinal(a.name, b.name);
        });
        return sorted;
    }

    private static long GetStableId(Object obj)
    {
        // Keys come from the object's EntityId, so the same object maps to the same row in every
        // snapshot.
        return (long)EntityId.ToULong(obj.GetEntityId());
    }
}
