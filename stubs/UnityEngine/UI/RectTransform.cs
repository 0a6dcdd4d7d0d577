// Stand-in for UnityEngine.RectTransform: anchors, pivot, size and offsets laid out in the parent's rect.
namespace UnityEngine
{
    /// <summary>
    /// A Transform laid out as a rectangle in its parent's rectangle. The anchored position is the stored
    /// value; the Transform's local position follows it, and a position written straight to the Transform
    /// is read back into it. A root screen-space Canvas covers the screen (world units are screen pixels).
    /// </summary>
    public class RectTransform : Transform
    {
        Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        Vector2 _pivot = new Vector2(0.5f, 0.5f);
        Vector2 _sizeDelta = new Vector2(100f, 100f);
        Vector2 _anchoredPosition;
        Vector3 _lastLocal;

        public Vector2 anchorMin
        {
            get { SyncUp(); return _anchorMin; }
            set { SyncUp(); _anchorMin = value; Refresh(); }
        }

        public Vector2 anchorMax
        {
            get { SyncUp(); return _anchorMax; }
            set { SyncUp(); _anchorMax = value; Refresh(); }
        }

        public Vector2 pivot
        {
            get { SyncUp(); return _pivot; }
            set { SyncUp(); _pivot = value; Refresh(); }
        }

        public Vector2 sizeDelta
        {
            get { SyncUp(); return _sizeDelta; }
            set { SyncUp(); _sizeDelta = value; Refresh(); }
        }

        public Vector2 anchoredPosition
        {
            get { SyncUp(); return _anchoredPosition; }
            set { SyncUp(); _anchoredPosition = value; Refresh(); }
        }

        /// <summary>Lower-left corner relative to the lower-left anchor.</summary>
        public Vector2 offsetMin
        {
            get { SyncUp(); return OffsetMin(); }
            set
            {
                SyncUp();
                Vector2 offset = value - OffsetMin();
                _sizeDelta -= offset;
                _anchoredPosition += new Vector2(offset.x * (1f - _pivot.x), offset.y * (1f - _pivot.y));
                Refresh();
            }
        }

        /// <summary>Upper-right corner relative to the upper-right anchor.</summary>
        public Vector2 offsetMax
        {
            get { SyncUp(); return OffsetMax(); }
            set
            {
                SyncUp();
                Vector2 offset = value - OffsetMax();
                _sizeDelta += offset;
                _anchoredPosition += new Vector2(offset.x * _pivot.x, offset.y * _pivot.y);
                Refresh();
            }
        }

        /// <summary>The rectangle in this transform's local space (origin at the pivot).</summary>
        public Rect rect
        {
            get
            {
                SyncUp();
                return LocalRect();
            }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right corners in world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.y, 0f));
        }

        /// <summary>The rectangle on screen in pixels (world-space canvases are projected by their camera).</summary>
        internal Rect ScreenRect()
        {
            var corners = new Vector3[4];
            GetWorldCorners(corners);
            Canvas root = Canvas.RootOf(this);
            if (root != null && root.renderMode == RenderMode.WorldSpace)
            {
                Camera cam = root.worldCamera != null ? root.worldCamera : Camera.main;
                if (cam != null)
                    for (int i = 0; i < 4; i++)
                        corners[i] = cam.WorldToScreenPoint(corners[i]);
            }
            float xMin = corners[0].x, xMax = corners[0].x, yMin = corners[0].y, yMax = corners[0].y;
            for (int i = 1; i < 4; i++)
            {
                xMin = Mathf.Min(xMin, corners[i].x);
                xMax = Mathf.Max(xMax, corners[i].x);
                yMin = Mathf.Min(yMin, corners[i].y);
                yMax = Mathf.Max(yMax, corners[i].y);
            }
            return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
        }

        Vector2 OffsetMin() => _anchoredPosition - new Vector2(_sizeDelta.x * _pivot.x, _sizeDelta.y * _pivot.y);

        Vector2 OffsetMax() =>
            _anchoredPosition + new Vector2(_sizeDelta.x * (1f - _pivot.x), _sizeDelta.y * (1f - _pivot.y));

        Vector2 ParentSize()
        {
            if (parentInternal is RectTransform p)
            {
                Rect r = p.LocalRect();
                return new Vector2(r.width, r.height);
            }
            return Vector2.zero;
        }

        Rect LocalRect()
        {
            Vector2 parentSize = ParentSize();
            float w = parentSize.x * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x;
            float h = parentSize.y * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y;
            return new Rect(-_pivot.x * w, -_pivot.y * h, w, h);
        }

        /// <summary>Where anchoredPosition is measured from, in the parent's local space.</summary>
        Vector2 AnchorReference()
        {
            if (!(parentInternal is RectTransform p))
                return Vector2.zero;
            Rect r = p.LocalRect();
            float ax = _anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x;
            float ay = _anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y;
            return new Vector2(r.x + r.width * ax, r.y + r.height * ay);
        }

        /// <summary>Brings the ancestors, then this transform, up to date.</summary>
        internal void SyncUp()
        {
            if (parentInternal is RectTransform p)
                p.SyncUp();
            SyncSelf();
        }

        /// <summary>Updates this transform after one of its own values changed, then its children.</summary>
        void Refresh()
        {
            SyncSelf();
            SyncChildren();
        }

        void SyncChildren()
        {
            foreach (Transform child in children)
            {
                if (child is RectTransform rc)
                {
                    rc.SyncSelf();
                    rc.SyncChildren();
                }
            }
        }

        /// <summary>Reads back a position written to the Transform, then places the Transform from the layout.</summary>
        void SyncSelf()
        {
            Canvas canvas = gameObject.GetComponent<Canvas>();
            if (canvas != null && canvas.renderMode != RenderMode.WorldSpace && canvas.isRootCanvas)
            {
                CoverScreen(canvas.scaleFactor);
                return;
            }
            Vector3 local = localPosition;
            Vector2 reference = AnchorReference();
            if (local != _lastLocal)
                _anchoredPosition = new Vector2(local.x - reference.x, local.y - reference.y);
            var wanted = new Vector3(reference.x + _anchoredPosition.x, reference.y + _anchoredPosition.y, local.z);
            if (wanted != local)
                localPosition = wanted;
            _lastLocal = wanted;
        }

        /// <summary>A root screen-space canvas: screen-sized, centred on the screen, scaled by the canvas scale.</summary>
        void CoverScreen(float scale)
        {
            if (scale <= 0f)
                scale = 1f;
            _anchorMin = Vector2.zero;
            _anchorMax = Vector2.zero;
            _pivot = new Vector2(0.5f, 0.5f);
            _sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
            var s = new Vector3(scale, scale, scale);
            if (localScale != s)
                localScale = s;
            var centre = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            if (position != centre)
                position = centre;
            _lastLocal = localPosition;
            _anchoredPosition = new Vector2(_lastLocal.x, _lastLocal.y);
        }
    }
}
