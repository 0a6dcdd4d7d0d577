// Stand-in for uGUI's CanvasScaler, GraphicRaycaster, layout components, Shadow/Outline and masks (layout and effects are held, not run).
using System;

namespace UnityEngine.UI
{
    /// <summary>Scales a canvas: a constant factor, or from a reference resolution.</summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight,
            Expand,
            Shrink
        }

        public ScaleMode uiScaleMode { get; set; }

        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);

        public ScreenMatchMode screenMatchMode { get; set; }

        public float matchWidthOrHeight { get; set; }

        public float scaleFactor { get; set; } = 1f;

        /// <summary>The scale this scaler gives its canvas at the current screen size.</summary>
        internal float CanvasScale()
        {
            if (uiScaleMode == ScaleMode.ConstantPixelSize)
                return scaleFactor;
            if (uiScaleMode == ScaleMode.ConstantPhysicalSize)
                return 1f;
            float w = Screen.width / referenceResolution.x;
            float h = Screen.height / referenceResolution.y;
            switch (screenMatchMode)
            {
                case ScreenMatchMode.Expand:
                    return Mathf.Min(w, h);
                case ScreenMatchMode.Shrink:
                    return Mathf.Max(w, h);
                default:
                    float log = MathF.Log2(w) + (MathF.Log2(h) - MathF.Log2(w)) * matchWidthOrHeight;
                    return MathF.Pow(2f, log);
            }
        }
    }

    /// <summary>Marks a canvas as hit by the pointer (holder; the host raycasts every active canvas).</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : MonoBehaviour
    {
    }

    /// <summary>Base of the layout groups (held; children are not moved).</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : MonoBehaviour
    {
        public TextAnchor childAlignment { get; set; }
    }

    /// <summary>Base of the horizontal and vertical layout groups.</summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        public bool childControlWidth { get; set; } = true;

        public bool childControlHeight { get; set; } = true;

        public bool childForceExpandWidth { get; set; } = true;

        public bool childForceExpandHeight { get; set; } = true;
    }

    /// <summary>Lays children out in a row (held).</summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>Lays children out in a column (held).</summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>Lays children out in a grid (held).</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        public Vector2 spacing { get; set; }

        public Constraint constraint { get; set; }

        public int constraintCount { get; set; } = 2;
    }

    /// <summary>Size wishes of one layout child (held).</summary>
    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout { get; set; }

        public float minWidth { get; set; } = -1f;

        public float minHeight { get; set; } = -1f;

        public float preferredWidth { get; set; } = -1f;

        public float preferredHeight { get; set; } = -1f;

        public float flexibleWidth { get; set; } = -1f;

        public float flexibleHeight { get; set; } = -1f;
    }

    /// <summary>Sizes a rect to its content (held).</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        public FitMode horizontalFit { get; set; }

        public FitMode verticalFit { get; set; }
    }

    /// <summary>Layout rebuilds; nothing to do since layout is held.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }

    /// <summary>A drop shadow on a graphic (held).</summary>
    public class Shadow : MonoBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);

        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    /// <summary>An outline around a graphic (held).</summary>
    public class Outline : Shadow
    {
    }

    /// <summary>Clips children to a graphic (held; pointer hits are not clipped).</summary>
    public class Mask : MonoBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    /// <summary>Clips children to the rect (held; pointer hits are not clipped).</summary>
    public class RectMask2D : MonoBehaviour
    {
    }
}
