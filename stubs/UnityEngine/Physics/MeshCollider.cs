// Stand-in for UnityEngine's MeshCollider (queries use the box of the mesh's bounds).
namespace UnityEngine
{
    /// <summary>Mesh collider; collides as the oriented box of its mesh's bounds.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override bool TryGetShape(out PhysicsShape shape)
        {
            shape = default;
            if (sharedMesh == null)
                return false;
            Bounds b = sharedMesh.bounds;
            shape = PhysicsShape.Box(transform.TransformPoint(b.center), transform.rotation, Vector3.Scale(b.extents, transform.lossyScale));
            return true;
        }
    }
}
