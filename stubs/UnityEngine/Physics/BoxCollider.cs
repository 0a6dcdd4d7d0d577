// Stand-in for UnityEngine's BoxCollider (an oriented box in world space).
namespace UnityEngine
{
    /// <summary>Box collider: center and size in the transform's local space.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal override bool TryGetShape(out PhysicsShape shape)
        {
            shape = PhysicsShape.Box(transform.TransformPoint(center), transform.rotation, Vector3.Scale(size, transform.lossyScale) * 0.5f);
            return true;
        }
    }
}
