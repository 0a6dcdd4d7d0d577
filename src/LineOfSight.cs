/*
 * Tests whether a straight line from a viewer's eye point to a target's aim point is clear, using
 * one physics raycast that ignores triggers.
 */
using UnityEngine;

/// <summary>
/// Raycast line-of-sight checks for casts and auto attack.
/// </summary>
public static class LineOfSight
{
    public static Vector3 EyePosition(Transform t, float eyeHeight)
    {
        return t.position + Vector3.up * eyeHeight;
    }

    public static Vector3 AimPosition(Transform t, float aimHeight)
    {
        // Aims at the centre of the first collider on the target or its children; without one, it
        // uses a fixed height above the pivot.
        Collider col = t.GetComponentInChildren<Collider>();
        if (col != null)
            return col.bounds.center;
        return t.position + Vector3.up * aimHeight;
    }

    public static bool HasLOS(Transform viewer, Transform target,
        float viewerEyeHeight = 1.2f, float targetAimHeight = 0.9f)
    {
        if (viewer == null || target == null)
            return false;

        Vector3 from = EyePosition(viewer, viewerEyeHeight);
        Vector3 to = AimPosition(target, targetAimHeight);
        Vector3 dir = to - from;
        float dist = dir.magnitude;
        // Points closer than 0.05 units count as visible without a raycast.
        if (dist <= 0.05f)
            return true;

        dir /= dist;
        if (!Physics.Raycast(from, dir, out RaycastHit hit, dist, ~0, QueryTriggerInteraction.Ignore))
            return true;

        Transform hitT = hit.transform;
        // A hit on the target, a child of it, or an object it is nested under still counts as
        // clear, as does a hit whose nearest Health parent is the target.
        if (hitT == target || hitT.IsChildOf(target) || target.IsChildOf(hitT))
            return true;

        Health h = hitT.GetComponentInParent<Health>();
        if (h != null && h.transform == target)
            return true;

        return false;
    }
}
