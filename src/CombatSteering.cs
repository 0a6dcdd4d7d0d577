/*
 * Returns horizontal unit directions for an AI that must move around world geometry. SteerClear
 * tests the wanted direction with a sphere cast and falls back to sliding along the wall it hits,
 * then to one of two perpendiculars, returning zero when all are blocked. SeekLosDirection runs a
 * fixed list of sideways and backward candidates through SteerClear. It returns the first
 * candidate whose point 1.4 units along it can see the target.
 */
using UnityEngine;

/// <summary>Obstacle steering toward a target.</summary>
public static class CombatSteering
{
    private static int ObstacleMask =>
        UnitGhostCollision.WorldCollisionMask;

    /// <summary>Slide or detour when a wall blocks the straight line to the target.</summary>
    public static Vector3 SteerClear(Transform self, Vector3 desiredDir, float radius = 0.5f, float probeDist = 1.5f)
    {
        if (self == null) return Vector3.zero;
        desiredDir.y = 0f;
        if (desiredDir.sqrMagnitude < 0.0001f) return Vector3.zero;
        desiredDir.Normalize();

        var cc = self.GetComponent<CharacterController>();
        // The probe is at least as wide as the character controller's radius plus 0.08.
        if (cc != null) radius = Mathf.Max(radius, cc.radius + 0.08f);

        var mask = ObstacleMask;
        // Casts start 0.9 units above the transform's position.
        var probeOrigin = self.position + Vector3.up * 0.9f;

        if (!Physics.SphereCast(probeOrigin, radius, desiredDir, out RaycastHit hit, probeDist, mask,
            QueryTriggerInteraction.Ignore))
            return desiredDir;

        // Slide along wall first
        var slide = Vector3.ProjectOnPlane(desiredDir, hit.normal);
        slide.y = 0f;
        if (slide.sqrMagnitude > 0.01f)
        {
            slide.Normalize();
            // The slide is accepted only if it stays clear for 70% of the probe distance.
            if (!Physics.SphereCast(probeOrigin, radius, slide, out RaycastHit h2, probeDist * 0.7f, mask,
                QueryTriggerInteraction.Ignore))
                return slide;
        }

        var left = Vector3.Cross(Vector3.up, desiredDir).normalized;
        var right = -left;
        bool leftClear = !Physics.SphereCast(probeOrigin, radius, left, out RaycastHit _, probeDist * 0.8f, mask,
            QueryTriggerInteraction.Ignore);
        bool rightClear = !Physics.SphereCast(probeOrigin, radius, right, out RaycastHit _, probeDist * 0.8f, mask,
            QueryTriggerInteraction.Ignore);

        // When only one side is clear it is taken; when both are, the one named left wins; when
        // neither is, zero is returned.
        if (leftClear && !rightClear) return left;
        if (rightClear && !leftClear) return right;
        if (leftClear) return left;
        return Vector3.zero;
    }

    // Pick a sideways or backward direction that is both geometrically clear
    // and has line of sight to the target from a little way along it.
    public static Vector3 SeekLosDirection(Transform self, Transform target, float eyeHeight, float strafeSign)
    {
        if (self == null || target == null) return Vector3.zero;
        var toTarget = target.position - self.position;
        toTarget.y = 0f;
        if (toTarget.sqrMagnitude < 0.01f) return Vector3.zero;
        toTarget.Normalize();

        // strafeSign picks which side the first candidate favours; zero counts as positive.
        var right = Vector3.Cross(Vector3.up, toTarget) * Mathf.Sign(strafeSign == 0f ? 1f : strafeSign);

        var candidates = new[] {
            (right * 1.10f + toTarget * 0.15f).normalized,
            (-right * 1.10f + toTarget * 0.15f).normalized,
            (right * 0.9f - toTarget * 0.35f).normalized,
            (-right * 0.9f - toTarget * 0.35f).normalized,
            -toTarget * 0.25f,
        };

        foreach (var c in candidates)
        {
            // The last, pure-backward candidate has length 0.25, and its square of 0.0625 passes
            // this check.
            if (c.sqrMagnitude < 0.01f) continue;
            var dir = c.normalized;

            // Must be geometrically clear
            var geo = SteerClear(self, dir, 0.5f, 1.5f);
            // SteerClear may return a slide rather than dir, but only the candidate itself is ever
            // returned; a zero result means it is blocked on every side.
            if (geo.sqrMagnitude < 0.01f) continue;

            // Must have clean LOS from slightly ahead in this direction
            var from = self.position + dir * 1.4f + Vector3.up * eyeHeight;
            var to = target.position + Vector3.up * eyeHeight;
            // Linecast returning false means nothing on the obstacle mask lies between the two
            // eye-height points.
            if (!Physics.Linecast(from, to, ObstacleMask, QueryTriggerInteraction.Ignore))
                return dir;
        }

        return Vector3.zero;
    }
}
