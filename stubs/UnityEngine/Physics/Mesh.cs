// Stand-in for UnityEngine's Mesh: vertices, triangles and bounds, plus the unit meshes of the primitives.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Vertex and triangle lists; bounds follow the vertices.</summary>
    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        int[] _triangles = new int[0];

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                _vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                bounds = BoundsOf(_vertices);
            }
        }

        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            // Unity's setter refuses, with an error, index arrays that point past the vertex array
            // or whose length is not a multiple of three; this stub stores any array unchecked.
            set => _triangles = value != null ? (int[])value.Clone() : new int[0];
        }

        public Bounds bounds { get; private set; }

        public void Clear()
        {
            vertices = null;
            triangles = null;
        }

        static Bounds BoundsOf(Vector3[] points)
        {
            if (points.Length == 0)
                return new Bounds(Vector3.zero, Vector3.zero);
            var b = new Bounds(points[0], Vector3.zero);
            foreach (Vector3 p in points)
                b.Encapsulate(p);
            return b;
        }

        /// <summary>The unit mesh of a primitive: cube 1, sphere diameter 1, capsule and cylinder 2 high, plane 10x10, quad 1x1.</summary>
        internal static Mesh CreatePrimitiveMesh(PrimitiveType type)
        {
            // Unity's primitive meshes are more finely divided and also carry normals and UVs;
            // these hold only coarse vertices and triangles of the same overall sizes.
            var verts = new List<Vector3>();
            var tris = new List<int>();
            switch (type)
            {
                case PrimitiveType.Cube:
                    for (int i = 0; i < 8; i++)
                        verts.Add(new Vector3((i & 1) != 0 ? 0.5f : -0.5f, (i & 2) != 0 ? 0.5f : -0.5f, (i & 4) != 0 ? 0.5f : -0.5f));
                    tris.AddRange(new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5 });
                    break;
                case PrimitiveType.Plane:
                    Flat(verts, tris, 10f, false);
                    break;
                case PrimitiveType.Quad:
                    Flat(verts, tris, 1f, true);
                    break;
                case PrimitiveType.Cylinder:
                    Lathe(verts, tris, new[] { (0f, -1f), (0.5f, -1f), (0.5f, 1f), (0f, 1f) });
                    break;
                default:
                    // Sphere and capsule: a half circle of radius 0.5, its halves moved 0.5 apart for the capsule.
                    float shift = type == PrimitiveType.Capsule ? 0.5f : 0f;
                    var profile = new List<(float, float)>();
                    for (int i = 0; i <= 8; i++)
                    {
                        float a = -MathF.PI / 2f + MathF.PI * i / 8f;
                        float r = 0.5f * MathF.Cos(a), y = 0.5f * MathF.Sin(a);
                        if (i <= 4)
                            profile.Add((r, y - shift));
                        if (i > 4 || (i == 4 && shift > 0f))
                            profile.Add((r, y + shift));
                    }
                    Lathe(verts, tris, profile.ToArray());
                    break;
            }
            return new Mesh { name = type.ToString(), vertices = verts.ToArray(), triangles = tris.ToArray() };
        }

        // A square of the given side, on XZ facing up, or on XY facing -Z.
        static void Flat(List<Vector3> verts, List<int> tris, float side, bool upright)
        {
            float h = side * 0.5f;
            foreach ((float u, float v) in new[] { (-h, -h), (h, -h), (h, h), (-h, h) })
                verts.Add(upright ? new Vector3(u, v, 0f) : new Vector3(u, 0f, v));
            tris.AddRange(new[] { 0, 2, 1, 0, 3, 2 });
        }

        // Turns a (radius, height) profile around the Y axis in 16 segments.
        static void Lathe(List<Vector3> verts, List<int> tris, (float r, float y)[] profile)
        {
            const int segments = 16;
            for (int p = 0; p < profile.Length; p++)
            {
                for (int s = 0; s < segments; s++)
                {
                    float a = 2f * MathF.PI * s / segments;
                    verts.Add(new Vector3(profile[p].r * MathF.Cos(a), profile[p].y, profile[p].r * MathF.Sin(a)));
                    if (p == 0)
                        continue;
                    int cur = p * segments + s, next = p * segments + (s + 1) % segments;
                    tris.AddRange(new[] { cur - segments, cur, next, cur - segments, next, next - segments });
                }
            }
        }
    }
}
