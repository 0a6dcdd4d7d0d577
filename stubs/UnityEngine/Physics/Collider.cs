// Stand-in for UnityEngine's Collider (the base of every collider, CharacterController included).
namespace UnityEngine
{
    /// <summary>A shape the physics queries, triggers and character controllers see.</summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        /// <summary>Layers this collider never collides with (used by CharacterController.Move).</summary>
        public LayerMask excludeLayers { get; set; }

        public LayerMask includeLayers { get; set; }

        /// <summary>The world axis-aligned box around the collider.</summary>
        public Bounds bounds => TryGetShape(out PhysicsShape shape) ? shape.WorldBounds() : new Bounds(transform.position, Vector3.zero);

        /// <summary>The collider's shape in world space; false when it has none.</summary>
        internal virtual bool TryGetShape(out PhysicsShape shape)
        {
            shape = default;
            return false;
        }

        /// <summary>True when the collider takes part in physics: alive, enabled, on an active object.</summary>
        internal bool IsLive => !destroyed && enabled && gameObject.activeInHierarchy;

        internal static float MaxAbs(float a, float b) => System.Math.Max(System.Math.Abs(a), System.Math.Abs(b));
    }
}
