// Stand-in for UnityEngine's Physics: ray, sphere and overlap queries over the scene's colliders.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Scene queries against live colliders, filtered by layer mask and trigger rule.</summary>
    public static class Physics
    {
        static readonly int[] IgnoredLayers = new int[32];

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Closest(Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(ray.origin, 0f, ray.direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Closest(Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

        /// <summary>Every hit of the swept sphere; a collider the sphere overlaps at the start is a hit at distance 0 with a zero point.</summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<RaycastHit> hits = Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
            foreach (Collider c in OverlapSphere(origin, radius, layerMask, queryTriggerInteraction))
                hits.Add(new RaycastHit { normal = -direction.normalized, collider = c });
            return hits.ToArray();
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(start, 0f, end - start, (end - start).magnitude, layerMask, queryTriggerInteraction).Count > 0;

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            var result = new List<Collider>();
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (c.TryGetShape(out PhysicsShape shape) && (shape.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
                    result.Add(c);
            }
            return result.ToArray();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask) =>
            OverlapSphere(position, radius, layerMask, QueryTriggerInteraction.UseGlobal).Length > 0;

        /// <summary>Makes collisions between the two layers ignored (or not) by character controllers and triggers.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (ignore)
            {
                IgnoredLayers[layer1] |= 1 << layer2;
                IgnoredLayers[layer2] |= 1 << layer1;
            }
            else
            {
                IgnoredLayers[layer1] &= ~(1 << layer2);
                IgnoredLayers[layer2] &= ~(1 << layer1);
            }
        }

        /// <summary>Nothing to do: every query reads the transforms as they are.</summary>
        public static void SyncTransforms()
        {
        }

        internal static bool LayersIgnored(int layer1, int layer2) => (IgnoredLayers[layer1] & (1 << layer2)) != 0;

        /// <summary>Live colliders on the mask's layers, without triggers when the rule says Ignore.</summary>
        internal static List<Collider> Candidates(int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var list = new List<Collider>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                // QueryTriggerInteraction.UseGlobal is treated here as hitting triggers. Unity
                // instead reads the Physics.queriesHitTriggers setting, which is true by default,
                // and this stub has no such setting.
                if (c.IsLive && (layerMask & (1 << c.gameObject.layer)) != 0 &&
                    !(c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore))
                    list.Add(c);
            }
            return list;
        }

        // Every hit of a ray (radius 0) or a sphere swept along direction; colliders the start overlaps are not hit.
        static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero)
                return hits;
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (!c.TryGetShape(out PhysicsShape shape) ||
                    !shape.Raycast(origin, dir, radius, maxDistance, out float distance, out Vector3 normal))
                    continue;
                Vector3 center = origin + dir * distance;
                hits.Add(new RaycastHit
                {
                    point = radius > 0f ? shape.ClosestPoint(center) : center,
                    normal = normal,
                    distance = distance,
                    collider = c
                });
            }
            return hits;
        }

        static bool Closest(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = default;
            if (hits.Count == 0)
                return false;
            hitInfo = hits[0];
            foreach (RaycastHit h in hits)
            {
                if (h.distance < hitInfo.distance)
                    hitInfo = h;
            }
            return true;
        }
    }
}
