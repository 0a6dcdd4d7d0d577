// Stand-in for UnityEngine's Rect (screen rectangles used by the game's IMGUI and UI code).
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>Axis-aligned 2D rectangle: position (x, y) and size (width, height).</summary>
    public struct Rect : IEquatable<Rect>
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>Right edge; setting it keeps x and changes width.</summary>
        public float xMax
        {
            get => x + width;
            set => width = value - x;
        }

        /// <summary>Bottom edge (in GUI space); setting it keeps y and changes height.</summary>
        public float yMax
        {
            get => y + height;
            set => height = value - y;
        }

        /// <summary>True when the point lies inside (right and bottom edges excluded).</summary>
        public bool Contains(Vector2 point) =>
            point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;

        public static bool operator ==(Rect a, Rect b) => a.Equals(b);
        public static bool operator !=(Rect a, Rect b) => !a.Equals(b);

        public bool Equals(Rect other) =>
            x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height);
        public override bool Equals(object other) => other is Rect r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(x, y, width, height);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }
}
