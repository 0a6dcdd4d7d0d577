using FishNet;
using FishNet.Managing.Timing;
using UnityEngine;

/// <summary>
/// Server-side rewind helper: temporarily places tracked targets at their transform
/// position from a given client tick, then restores.
///
/// Use it like:
/// <code>
/// LagCompensation.Rollback(clientTick);
/// try
/// {
///     // server-side hitbox / line check ...
/// }
/// finally
/// {
///     LagCompensation.Return();
/// }
/// </code>
///
/// Implementation is intentionally simple: each <see cref="LagCompensationBuffer"/> keeps a
/// small ring buffer of past transform poses; Rollback picks the snapshot at the requested
/// tick (or the newest one before it) and snaps the transform to it. The CharacterController
/// is disabled inside the rewind window. The captured "current" positions are restored only
/// in <see cref="Return"/>, so nested calls are not supported - they're not needed for the
/// hit-validation pattern above.
///
/// No-op on clients (server-only). Targets without a matching snapshot stay at their
/// current pose.
/// </summary>
public static class LagCompensation
{
    /// <summary>
    /// Static state means one rewind at a time for the whole server.
    /// </summary>
    static bool _active;
    static uint _rewoundTick;

    public static bool IsActive => _active;
    public static uint RewoundTick => _rewoundTick;

    /// <summary>Move every tracked LagCompensationBuffer to its position at <paramref name="clientTick"/>.</summary>
    public static void Rollback(uint clientTick)
    {
        if (!InstanceFinder.IsServerStarted)
            return;
        // A rollback while another is active first restores the earlier one rather than nesting.
        if (_active)
            Return();

        // Each buffer rewinds to its newest snapshot at or before this tick.
        _rewoundTick = clientTick;
        var all = LagCompensationBuffer.All;
        for (int i = 0; i < all.Count; i++)
        {
            var b = all[i];
            if (b == null)
                continue;
            b.PushRewind(clientTick);
        }
        _active = true;
    }

    /// <summary>
    /// Invalid precise ticks are ignored, so no rewind happens.
    /// </summary>
    public static void Rollback(PreciseTick pt)
    {
        if (!pt.IsValid())
            return;
        Rollback(pt.Tick);
    }

    public static void Return()
    {
        if (!_active)
            return;
        var all = LagCompensationBuffer.All;
        for (int i = 0; i < all.Count; i++)
        {
            var b = all[i];
            if (b == null)
                continue;
            b.PopRewind();
        }
        _active = false;
        // Zero means no rewind is active.
        _rewoundTick = 0;
    }

    // ------------------------------------------------------- validation helpers

    /// <summary>
    /// Convenient melee-range check that respects the rewound state. Returns true
    /// when <paramref name="target"/> is within <paramref name="range"/> of
    /// <paramref name="attacker"/>. Position is rewound when Rollback is active.
    /// </summary>
    public static bool IsInMeleeRange(Transform attacker, Transform target, float range, float skin = 0.1f)
    {
        if (attacker == null || target == null)
            return false;
        // Only horizontal distance counts; a height difference never causes a miss.
        Vector3 a = attacker.position;
        Vector3 t = target.position;
        a.y = 0f;
        t.y = 0f;
        // skin widens the range. With range 5 and skin 0.1, squared distances up to 26.01 are
        // hits.
        float max = range + skin;
        return (a - t).sqrMagnitude <= max * max;
    }

    /// <summary>
    /// Bundled "did the hit happen at clientTick" check used by NetworkMeleeAuthority.
    /// Always rewinds even if the caller forgot to; safe to call from any server method.
    /// </summary>
    public static bool CheckMeleeRange(Transform attacker, Transform target, float range, uint clientTick, float skin = 0.1f)
    {
        if (!InstanceFinder.IsServerStarted)
            return false;
        // A rollback already active for the caller is replaced, then ended in finally, so the
        // caller's earlier rewind does not survive this call.
        Rollback(clientTick);
        try
        {
            return IsInMeleeRange(attacker, target, range, skin);
        }
        finally
        {
            Return();
        }
    }
}
