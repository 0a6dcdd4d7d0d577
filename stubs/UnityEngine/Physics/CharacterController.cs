// Stand-in for UnityEngine's CharacterController: an upright capsule moved by Move that stands on and slides along colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Upright capsule moved by Move: collides with non-trigger colliders, steps up small ledges.</summary>
    public class CharacterController : Collider
    {
        Vector3 _bottomOffset;
        Vector3 _topOffset;
        float _bodyRadius;
        float _stepTop;
        bool _steepGround;

        public float height { get; set; } = 2f;

        public float radius { get; set; } = 0.5f;

        public Vector3 center { get; set; }

        public float slopeLimit { get; set; } = 45f;

        public float stepOffset { get; set; } = 0.3f;

        public float skinWidth { get; set; } = 0.08f;

        public float minMoveDistance { get; set; } = 0.001f;

        public bool enableOverlapRecovery { get; set; } = true;

        /// <summary>When false, other controllers pass through this one.</summary>
        public bool detectCollisions { get; set; } = true;

        /// <summary>True when the last Move touched ground below.</summary>
        public bool isGrounded { get; private set; }

        /// <summary>The distance the last Move really covered, per second.</summary>
        public Vector3 velocity { get; private set; }

        internal override bool TryGetShape(out PhysicsShape shape)
        {
            shape = ShapeAt(transform.position);
            return true;
        }

        PhysicsShape ShapeAt(Vector3 position)
        {
            Vector3 s = transform.lossyScale;
            float r = radius * MaxAbs(s.x, s.z);
            float half = Math.Max(0f, height * Math.Abs(s.y) * 0.5f - r);
            Vector3 c = position + Vector3.Scale(center, s);
            return PhysicsShape.Capsule(c - Vector3.up * half, c + Vector3.up * half, r);
        }

        /// <summary>
        /// Moves by motion: up (step offset when grounded, plus any rise), then across, then down,
        /// pushing out of every collider it enters. Returns the sides that touched something.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!IsLive)
                return CollisionFlags.None;
            if (motion.magnitude < minMoveDistance)
            {
                velocity = Vector3.zero;
                return CollisionFlags.None;
            }
            Vector3 start = transform.position;
            PhysicsShape body = ShapeAt(start);
            _bottomOffset = body.A - start;
            _topOffset = body.B - start;
            _bodyRadius = body.Radius;
            _stepTop = body.A.y - body.Radius + stepOffset;
            List<PhysicsShape> obstacles = Obstacles(body, motion);

            var across = new Vector3(motion.x, 0f, motion.z);
            float lift = isGrounded && across.sqrMagnitude > 1e-10f ? stepOffset : 0f;
            Vector3 pos = start;
            CollisionFlags flags = Travel(ref pos, motion, lift, obstacles);
            if (lift > 0f && _steepGround && pos.y > start.y + 1e-3f)
            {
                // The step offset may not carry the controller up a slope steeper than slopeLimit.
                pos = start;
                flags = Travel(ref pos, motion, 0f, obstacles);
            }

            transform.position = pos;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            velocity = Time.deltaTime > 0f ? (pos - start) / Time.deltaTime : Vector3.zero;
            return flags;
        }

        // Up by lift plus any rise, across, then down by lift plus any fall.
        CollisionFlags Travel(ref Vector3 pos, Vector3 motion, float lift, List<PhysicsShape> obstacles)
        {
            _steepGround = false;
            CollisionFlags rise = Sweep(ref pos, Vector3.up * (lift + Math.Max(motion.y, 0f)), obstacles, false);
            CollisionFlags flags = motion.y > 0f ? rise : CollisionFlags.None;
            flags |= Sweep(ref pos, new Vector3(motion.x, 0f, motion.z), obstacles, false);
            return flags | Sweep(ref pos, Vector3.down * (lift + Math.Max(-motion.y, 0f)), obstacles, true);
        }

        // Solid colliders near the path that this controller collides with (not itself or its own children).
        List<PhysicsShape> Obstacles(PhysicsShape body, Vector3 motion)
        {
            Bounds area = body.WorldBounds();
            Bounds end = area;
            end.center += motion;
            area.Encapsulate(end);
            area.extents += Vector3.one * (stepOffset + 0.1f);
            int self = gameObject.layer;
            var list = new List<PhysicsShape>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                int layer = c.gameObject.layer;
                if (c == this || !c.IsLive || c.isTrigger || c.transform.IsChildOf(transform) ||
                    Physics.LayersIgnored(self, layer) || (excludeLayers & (1 << layer)) != 0 ||
                    (c is CharacterController other && !other.detectCollisions))
                    continue;
                if (c.TryGetShape(out PhysicsShape shape) && area.Intersects(shape.WorldBounds()))
                    list.Add(shape);
            }
            return list;
        }

        // Moves in steps of at most half the radius so thin colliders are not skipped.
        CollisionFlags Sweep(ref Vector3 pos, Vector3 move, List<PhysicsShape> obstacles, bool landing)
        {
            int steps = Math.Clamp((int)Math.Ceiling(move.magnitude / Math.Max(_bodyRadius * 0.5f, 0.02f)), 1, 64);
            var flags = CollisionFlags.None;
            for (int i = 0; i < steps; i++)
            {
                pos += move / steps;
                flags |= Resolve(ref pos, obstacles, landing);
            }
            return flags;
        }

        // Pushes the capsule out of what it overlaps: straight up off ground no higher than the step
        // offset (walkable slopes, or anything while landing), sideways off higher edges and walls.
        CollisionFlags Resolve(ref Vector3 pos, List<PhysicsShape> obstacles, bool landing)
        {
            float walkable = MathF.Cos(slopeLimit * Mathf.Deg2Rad);
            var flags = CollisionFlags.None;
            for (int pass = 0; pass < 4; pass++)
            {
                bool pushed = false;
                foreach (PhysicsShape shape in obstacles)
                {
                    float depth = shape.Penetration(pos + _bottomOffset, pos + _topOffset, _bodyRadius,
                        out Vector3 n, out Vector3 core, out float reach);
                    if (depth <= 1e-5f)
                        continue;
                    pushed = true;
                    Vector3 dir = n;
                    if (n.y > 0.01f && core.y - n.y * _bodyRadius <= _stepTop && (landing || n.y >= walkable))
                    {
                        dir = Vector3.up;
                        flags |= CollisionFlags.Below;
                        if (landing && !shape.FacesUp(core - n * (reach - depth), n, walkable))
                            _steepGround = true;
                    }
                    else if (n.y <= -0.5f)
                    {
                        flags |= CollisionFlags.Above;
                    }
                    else
                    {
                        flags |= CollisionFlags.Sides;
                        if (n.y > 0f && n.x * n.x + n.z * n.z > 1e-6f)
                            dir = new Vector3(n.x, 0f, n.z).normalized;
                    }
                    pos += dir * PushDistance(depth, n, dir, reach);
                }
                if (!pushed)
                    break;
            }
            return flags;
        }

        // How far to move along dir to clear a contact: exact for a point contact; for a segment
        // inside a box, the depth over the normal's share of dir.
        static float PushDistance(float depth, Vector3 n, Vector3 dir, float reach)
        {
            if (reach <= 0f)
                return depth / Math.Max(Vector3.Dot(n, dir), 0.05f);
            float d = reach - depth;
            float along = d * Vector3.Dot(n, dir);
            return MathF.Sqrt(along * along + reach * reach - d * d) - along;
        }
    }
}
