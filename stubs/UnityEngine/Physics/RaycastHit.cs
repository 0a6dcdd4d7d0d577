// Stand-in for UnityEngine's RaycastHit (one hit of a ray or sphere cast).
namespace UnityEngine
{
    /// <summary>Where a cast hit a collider, the surface normal there and how far the cast travelled.</summary>
    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }

        public Vector3 normal { get; internal set; }

        public float distance { get; internal set; }

        public Collider collider { get; internal set; }

        public Transform transform => collider != null ? collider.transform : null;
    }
}
