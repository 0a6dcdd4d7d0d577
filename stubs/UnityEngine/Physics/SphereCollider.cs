// Stand-in for UnityEngine's SphereCollider.
namespace UnityEngine
{
    /// <summary>Sphere collider: center in local space, radius scaled by the largest axis scale.</summary>
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        internal override bool TryGetShape(out PhysicsShape shape)
        {
            Vector3 s = transform.lossyScale;
            Vector3 c = transform.TransformPoint(center);
            shape = PhysicsShape.Capsule(c, c, radius * MaxAbs(s.x, MaxAbs(s.y, s.z)));
            return true;
        }
    }
}
