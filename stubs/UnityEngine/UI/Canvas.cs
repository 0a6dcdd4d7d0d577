// Stand-in for UnityEngine's Canvas, RenderMode, CanvasGroup and CanvasRenderer (uGUI roots and groups).
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    /// <summary>The root of a uGUI tree; a root screen-space canvas covers the screen.</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        float _scaleFactor = 1f;

        public RenderMode renderMode { get; set; }

        public int sortingOrder { get; set; }

        public bool overrideSorting { get; set; }

        public bool pixelPerfect { get; set; }

        public Camera worldCamera { get; set; }

        public float scaleFactor
        {
            get => _scaleFactor;
            set => _scaleFactor = value;
        }

        /// <summary>True when no ancestor has a Canvas.</summary>
        public bool isRootCanvas
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.gameObject.GetComponent<Canvas>() != null)
                        return false;
                return true;
            }
        }

        /// <summary>The topmost Canvas at or above t, or null.</summary>
        internal static Canvas RootOf(Transform t)
        {
            Canvas root = null;
            for (; t != null; t = t.parent)
            {
                Canvas c = t.gameObject.GetComponent<Canvas>();
                if (c != null)
                    root = c;
            }
            return root;
        }

        /// <summary>The sorting order that places t: the nearest overriding canvas's, else the root's.</summary>
        internal static int SortingOrderOf(Transform t)
        {
            Canvas last = null;
            for (; t != null; t = t.parent)
            {
                Canvas c = t.gameObject.GetComponent<Canvas>();
                if (c == null)
                    continue;
                if (c.overrideSorting)
                    return c.sortingOrder;
                last = c;
            }
            return last != null ? last.sortingOrder : 0;
        }
    }

    /// <summary>Alpha, interactability and raycast blocking for a subtree.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;

        /// <summary>False when an enabled group at or above t has the flag off.</summary>
        internal static bool Allows(Transform t, bool raycasts)
        {
            for (; t != null; t = t.parent)
                foreach (CanvasGroup g in t.gameObject.GetComponents<CanvasGroup>())
                    if (g.enabled && !(raycasts ? g.blocksRaycasts : g.interactable))
                        return false;
            return true;
        }
    }

    /// <summary>Holder for the renderer part of a uGUI graphic.</summary>
    public sealed class CanvasRenderer : Component
    {
    }
}
