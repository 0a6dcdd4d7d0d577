// Stand-in for UnityEngine's GUIStyle (a holder of the style properties the game sets).
namespace UnityEngine
{
    /// <summary>Look of an IMGUI control; held only, nothing is drawn.</summary>
    public class GUIStyle
    {
        /// <summary>Style that draws nothing.</summary>
        public static GUIStyle none { get; } = new GUIStyle();

        internal GUIStyle()
        {
        }

        /// <summary>Copies every property of another style.</summary>
        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.Copy();
            hover = other.hover.Copy();
            active = other.active.Copy();
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
        }

        public GUIStyleState normal { get; private set; } = new GUIStyleState();

        public GUIStyleState hover { get; private set; } = new GUIStyleState();

        public GUIStyleState active { get; private set; } = new GUIStyleState();

        public int fontSize { get; set; }

        public FontStyle fontStyle { get; set; }

        public TextAnchor alignment { get; set; }

        public bool wordWrap { get; set; }
    }
}
