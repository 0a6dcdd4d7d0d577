// Stand-in for UnityEngine.RectTransformUtility: screen point to a RectTransform's local point.
namespace UnityEngine
{
    /// <summary>Conversions between screen points and RectTransform space.</summary>
    public static class RectTransformUtility
    {
        /// <summary>
        /// Casts the screen point onto the rect's plane and gives it in the rect's local space. Screen-space
        /// canvases are laid out in screen pixels, so the camera is only used for world-space canvases.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam,
            out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Canvas root = Canvas.RootOf(rect);
            Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
            Vector3 direction = Vector3.forward;
            if (cam != null && root != null && root.renderMode == RenderMode.WorldSpace)
            {
                Ray ray = cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
                origin = ray.origin;
                direction = ray.direction;
            }
            Vector3 normal = rect.forward;
            float along = Vector3.Dot(direction, normal);
            if (Mathf.Abs(along) < 1e-6f)
                return false;
            float t = Vector3.Dot(rect.position - origin, normal) / along;
            Vector3 local = rect.InverseTransformPoint(origin + direction * t);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
