// Stand-in for UnityEngine's Ray (camera rays handed to the physics queries).
namespace UnityEngine
{
    /// <summary>Half-line from origin along a unit direction.</summary>
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; }

        public Vector3 direction { get; }
    }
}
