// Stand-in for UnityEngine's Rect (screen rectangles used by the game's IMGUI and UI code).
using System.Globalization;

namespace UnityEngine
{
    /// <summary>Axis-aligned 2D rectangle: position (x, y) and size (width, height).</summary>
    public struct Rect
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

        /// <summary>Right edge.</summary>
        public float xMax => x + width;

        /// <summary>Bottom edge (in GUI space).</summary>
        public float yMax => y + height;

        /// <summary>True when the point lies inside (right and bottom edges excluded).</summary>
        public bool Contains(Vector2 point) =>
            point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }
}
