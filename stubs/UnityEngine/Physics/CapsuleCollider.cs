// Stand-in for UnityEngine's CapsuleCollider.
namespace UnityEngine
{
    /// <summary>Capsule collider along a local axis (direction 0 = X, 1 = Y, 2 = Z).</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        public int direction { get; set; } = 1;

        internal override bool TryGetShape(out PhysicsShape shape)
        {
            Vector3 s = transform.lossyScale;
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float axisScale = direction == 0 ? s.x : direction == 2 ? s.z : s.y;
            float radiusScale = direction == 0 ? MaxAbs(s.y, s.z) : direction == 2 ? MaxAbs(s.x, s.y) : MaxAbs(s.x, s.z);
            float r = radius * radiusScale;
            float half = System.Math.Max(0f, height * System.Math.Abs(axisScale) * 0.5f - r);
            Vector3 c = transform.TransformPoint(center);
            Vector3 w = transform.rotation * axis * half;
            shape = PhysicsShape.Capsule(c - w, c + w, r);
            return true;
        }
    }
}
