// Stand-in for the physics engine's collision geometry: world-space capsules, spheres and oriented boxes.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A collider's shape in world space: a capsule (segment A-B with a radius; a sphere when A == B)
    /// or an oriented box (center, unit axes, half extents).
    /// </summary>
    internal struct PhysicsShape
    {
        internal bool IsBox;
        internal Vector3 A;
        internal Vector3 B;
        internal float Radius;
        internal Vector3 Center;
        internal Vector3 AxisX;
        internal Vector3 AxisY;
        internal Vector3 AxisZ;
        internal Vector3 Half;

        internal static PhysicsShape Capsule(Vector3 a, Vector3 b, float radius) =>
            new PhysicsShape { A = a, B = b, Radius = radius };

        internal static PhysicsShape Box(Vector3 center, Quaternion rotation, Vector3 half) =>
            new PhysicsShape
            {
                IsBox = true,
                Center = center,
                AxisX = rotation * Vector3.right,
                AxisY = rotation * Vector3.up,
                AxisZ = rotation * Vector3.forward,
                Half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z))
            };

        /// <summary>The world axis-aligned box around the shape.</summary>
        internal Bounds WorldBounds()
        {
            if (!IsBox)
            {
                var b = new Bounds(A, Vector3.zero);
                b.Encapsulate(B);
                b.extents += Vector3.one * Radius;
                return b;
            }
            var e = new Vector3(
                Math.Abs(AxisX.x) * Half.x + Math.Abs(AxisY.x) * Half.y + Math.Abs(AxisZ.x) * Half.z,
                Math.Abs(AxisX.y) * Half.x + Math.Abs(AxisY.y) * Half.y + Math.Abs(AxisZ.y) * Half.z,
                Math.Abs(AxisX.z) * Half.x + Math.Abs(AxisY.z) * Half.y + Math.Abs(AxisZ.z) * Half.z);
            return new Bounds(Center, e * 2f);
        }

        Vector3 ToLocal(Vector3 v) => new Vector3(Vector3.Dot(v, AxisX), Vector3.Dot(v, AxisY), Vector3.Dot(v, AxisZ));

        Vector3 ToWorld(Vector3 v) => AxisX * v.x + AxisY * v.y + AxisZ * v.z;

        Vector3 ClampToBox(Vector3 p)
        {
            Vector3 l = ToLocal(p - Center);
            l = new Vector3(Math.Clamp(l.x, -Half.x, Half.x), Math.Clamp(l.y, -Half.y, Half.y), Math.Clamp(l.z, -Half.z, Half.z));
            return Center + ToWorld(l);
        }

        /// <summary>The nearest point of the shape to p; p itself when p is inside.</summary>
        internal Vector3 ClosestPoint(Vector3 p)
        {
            if (IsBox)
                return ClampToBox(p);
            Vector3 q = ClosestOnSegment(A, B, p);
            Vector3 v = p - q;
            float d = v.magnitude;
            return d <= Radius ? p : q + v * (Radius / d);
        }

        /// <summary>
        /// First hit of a ray (unit direction) against the shape grown by inflate, within maxDistance.
        /// A ray that starts inside the grown shape does not hit it.
        /// </summary>
        internal bool Raycast(Vector3 origin, Vector3 dir, float inflate, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (IsBox)
                return RayBox(origin, dir, inflate, maxDistance, ref distance, ref normal);

            float r = Radius + inflate;
            if ((origin - ClosestOnSegment(A, B, origin)).sqrMagnitude < r * r)
                return false;
            float best = float.PositiveInfinity;
            RaySphere(origin, dir, A, r, ref best, ref normal);
            RaySphere(origin, dir, B, r, ref best, ref normal);
            Vector3 axis = B - A;
            float len = axis.magnitude;
            if (len > 1e-6f)
            {
                axis /= len;
                Vector3 m = origin - A;
                Vector3 dp = dir - axis * Vector3.Dot(dir, axis);
                Vector3 mp = m - axis * Vector3.Dot(m, axis);
                float a = Vector3.Dot(dp, dp);
                float b = Vector3.Dot(mp, dp);
                float c = Vector3.Dot(mp, mp) - r * r;
                float disc = b * b - a * c;
                if (a > 1e-10f && disc >= 0f)
                {
                    float t = (-b - MathF.Sqrt(disc)) / a;
                    float s = Vector3.Dot(m + dir * t, axis);
                    if (t >= 0f && t < best && s >= 0f && s <= len)
                    {
                        best = t;
                        normal = (origin + dir * t - (A + axis * s)) / r;
                    }
                }
            }
            if (best > maxDistance)
                return false;
            distance = best;
            return true;
        }

        static void RaySphere(Vector3 origin, Vector3 dir, Vector3 center, float r, ref float best, ref Vector3 normal)
        {
            Vector3 m = origin - center;
            float b = Vector3.Dot(m, dir);
            float disc = b * b - (Vector3.Dot(m, m) - r * r);
            if (disc < 0f)
                return;
            float t = -b - MathF.Sqrt(disc);
            if (t >= 0f && t < best)
            {
                best = t;
                normal = (origin + dir * t - center) / r;
            }
        }

        bool RayBox(Vector3 origin, Vector3 dir, float inflate, float maxDistance, ref float distance, ref Vector3 normal)
        {
            Vector3 o = ToLocal(origin - Center);
            Vector3 d = ToLocal(dir);
            // Widening each half extent gives a box with sharp corners, unlike a box grown by a
            // sphere of radius inflate, whose edges are rounded; a ray passing close to a corner
            // can therefore hit here where such a sphere would pass.
            Vector3 h = Half + Vector3.one * inflate;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            Vector3 enterNormal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
                float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float hi = i == 0 ? h.x : i == 1 ? h.y : h.z;
                if (Math.Abs(di) < 1e-9f)
                {
                    if (Math.Abs(oi) > hi)
                        return false;
                    continue;
                }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                if (near > tMin)
                {
                    tMin = near;
                    Vector3 axis = i == 0 ? AxisX : i == 1 ? AxisY : AxisZ;
                    enterNormal = di > 0f ? -axis : axis;
                }
                tMax = Math.Min(tMax, far);
                if (tMin > tMax)
                    return false;
            }
            if (tMin < 0f || tMin > maxDistance)
                return false;
            distance = tMin;
            normal = enterNormal;
            return true;
        }

        /// <summary>
        /// How deep the capsule a-b with radius r sinks into the shape (negative: the gap between them),
        /// with the unit normal that pushes the capsule out, the capsule's segment point nearest the
        /// shape and reach, the distance that point must keep from the shape's core (0 when the segment
        /// itself is inside a box).
        /// </summary>
        internal float Penetration(Vector3 a, Vector3 b, float r, out Vector3 normal, out Vector3 segmentPoint, out float reach)
        {
            Vector3 p, q;
            float shapeRadius = 0f;
            if (IsBox)
            {
                // Alternate between the nearest box point and the nearest segment point.
                p = ClosestOnSegment(a, b, Center);
                q = ClampToBox(p);
                for (int i = 0; i < 12; i++)
                {
                    p = ClosestOnSegment(a, b, q);
                    q = ClampToBox(p);
                }
                segmentPoint = p;
                reach = 0f;
                if ((p - q).sqrMagnitude < 1e-8f)
                    return BoxAxisPenetration(a, b, r, out normal);
            }
            else
            {
                ClosestSegmentPoints(a, b, A, B, out p, out q);
                shapeRadius = Radius;
            }
            Vector3 v = p - q;
            float dist = v.magnitude;
            normal = dist > 1e-5f ? v / dist : Vector3.up;
            segmentPoint = p;
            reach = r + shapeRadius;
            return reach - dist;
        }

        // The segment reaches into the box: push out along the box face that needs the least travel.
        float BoxAxisPenetration(Vector3 a, Vector3 b, float r, out Vector3 normal)
        {
            float best = float.PositiveInfinity;
            normal = Vector3.up;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = i == 0 ? AxisX : i == 1 ? AxisY : AxisZ;
                float h = i == 0 ? Half.x : i == 1 ? Half.y : Half.z;
                float pa = Vector3.Dot(a - Center, axis), pb = Vector3.Dot(b - Center, axis);
                float up = h - (Math.Min(pa, pb) - r);
                float down = Math.Max(pa, pb) + r + h;
                if (up < best)
                {
                    best = up;
                    normal = axis;
                }
                if (down < best)
                {
                    best = down;
                    normal = -axis;
                }
            }
            return best;
        }

        /// <summary>
        /// True when the surface at a contact point faces up at least minUp: a box face through the
        /// point, or the contact normal for round shapes.
        /// </summary>
        internal bool FacesUp(Vector3 point, Vector3 normal, float minUp)
        {
            if (!IsBox)
                return normal.y >= minUp;
            Vector3 l = ToLocal(point - Center);
            for (int i = 0; i < 3; i++)
            {
                float li = i == 0 ? l.x : i == 1 ? l.y : l.z;
                float hi = i == 0 ? Half.x : i == 1 ? Half.y : Half.z;
                float up = i == 0 ? AxisX.y : i == 1 ? AxisY.y : AxisZ.y;
                if (Math.Abs(li) >= hi - 1e-3f && Math.Sign(li) * up >= minUp)
                    return true;
            }
            return false;
        }

        /// <summary>True when the two shapes overlap (box against box compares their world boxes).</summary>
        internal bool Overlaps(PhysicsShape other)
        {
            if (!other.IsBox)
                return Penetration(other.A, other.B, other.Radius, out _, out _, out _) > 0f;
            if (!IsBox)
                return other.Penetration(A, B, Radius, out _, out _, out _) > 0f;
            // Unlike the engine's exact box test, two rotated boxes whose world axis-aligned boxes
            // meet count as overlapping here even when a gap lies between them.
            return WorldBounds().Intersects(other.WorldBounds());
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 < 1e-12f)
                return a;
            return a + ab * Math.Clamp(Vector3.Dot(p - a, ab) / len2, 0f, 1f);
        }

        static void ClosestSegmentPoints(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a <= 1e-12f && e <= 1e-12f)
            {
                s = t = 0f;
            }
            else if (a <= 1e-12f)
            {
                s = 0f;
                t = Math.Clamp(f / e, 0f, 1f);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-12f)
                {
                    t = 0f;
                    s = Math.Clamp(-c / a, 0f, 1f);
                }
                else
                {
                    float bb = Vector3.Dot(d1, d2);
                    float denom = a * e - bb * bb;
                    s = denom > 1e-12f ? Math.Clamp((bb * f - c * e) / denom, 0f, 1f) : 0f;
                    t = (bb * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Math.Clamp(-c / a, 0f, 1f);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Math.Clamp((bb - c) / a, 0f, 1f);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }
    }
}
