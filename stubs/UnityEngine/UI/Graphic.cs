// Stand-in for uGUI's Graphic, MaskableGraphic, Image and Text (holders of what they draw; Text estimates its size).
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
    /// <summary>A drawable uGUI element; raycast targets receive pointer events.</summary>
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public virtual bool raycastTarget { get; set; } = true;

        public Canvas canvas => GetComponentInParent<Canvas>();

        public RectTransform rectTransform => transform as RectTransform;
    }

    /// <summary>A graphic that masks can clip.</summary>
    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>Draws a sprite: simple, sliced, tiled or filled.</summary>
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        public enum OriginHorizontal
        {
            Left,
            Right
        }

        public enum Origin360
        {
            Bottom,
            Right,
            Top,
            Left
        }

        float _fillAmount = 1f;

        public Sprite sprite { get; set; }

        public Type type { get; set; }

        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

        public int fillOrigin { get; set; }

        public bool fillClockwise { get; set; } = true;

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }

        public bool preserveAspect { get; set; }
    }

    /// <summary>Draws a string; its preferred size is a plain estimate from the font size.</summary>
    public class Text : MaskableGraphic
    {
        const float CharWidth = 0.5f;
        const float LineHeight = 1.15f;

        string _text = "";

        public string text
        {
            get => _text;
            set => _text = value ?? "";
        }

        public int fontSize { get; set; } = 14;

        public FontStyle fontStyle { get; set; }

        public TextAnchor alignment { get; set; }

        public HorizontalWrapMode horizontalOverflow { get; set; }

        public VerticalWrapMode verticalOverflow { get; set; }

        public bool resizeTextForBestFit { get; set; }

        public bool supportRichText { get; set; } = true;

        /// <summary>Width of the longest line, without wrapping.</summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in Lines())
                    longest = Mathf.Max(longest, line.Length);
                return longest * fontSize * CharWidth;
            }
        }

        /// <summary>Height of the lines, wrapped at the rect's width when wrapping is on.</summary>
        public float preferredHeight
        {
            get
            {
                if (_text.Length == 0)
                    return 0f;
                float width = rectTransform != null ? rectTransform.rect.width : 0f;
                bool wrap = horizontalOverflow == HorizontalWrapMode.Wrap && width > 0f;
                int count = 0;
                foreach (string line in Lines())
                    count += wrap ? Mathf.Max(1, Mathf.CeilToInt(line.Length * fontSize * CharWidth / width)) : 1;
                return count * fontSize * LineHeight;
            }
        }

        string[] Lines()
        {
            string visible = supportRichText ? Regex.Replace(_text, "<[^>]*>", "") : _text;
            return visible.Split('\n');
        }
    }
}
