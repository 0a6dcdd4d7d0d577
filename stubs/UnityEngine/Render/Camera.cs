// Stand-in for UnityEngine's Camera: settings holder with real perspective projection.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>How a camera clears the screen before drawing.</summary>
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2
    }

    /// <summary>A view into the world; projects between world space and screen pixels.</summary>
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_cameras = new List<Camera>();

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        public float depth { get; set; }

        public RenderTexture targetTexture { get; set; }

        public bool allowHDR { get; set; } = true;

        public bool allowMSAA { get; set; } = true;

        /// <summary>Width over height of the render target (the screen unless a target texture is set).</summary>
        public float aspect => (float)PixelWidth / PixelHeight;

        /// <summary>The first enabled camera on an active object tagged "MainCamera", in creation order.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera cam in s_cameras)
                {
                    if (cam != null && cam.enabled && cam.gameObject.activeInHierarchy && cam.CompareTag("MainCamera"))
                        return cam;
                }
                return null;
            }
        }

        int PixelWidth => targetTexture != null ? targetTexture.width : Screen.width;

        int PixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        float TanHalfFov => (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>Pixels from the bottom-left corner in x and y; z is the distance along the camera's forward axis.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float halfHeight = local.z * TanHalfFov;
            float halfWidth = halfHeight * aspect;
            float ndcX = local.x / halfWidth;
            float ndcY = local.y / halfHeight;
            return new Vector3((ndcX + 1f) * 0.5f * PixelWidth, (ndcY + 1f) * 0.5f * PixelHeight, local.z);
        }

        /// <summary>A ray from the near plane through the given screen pixel (z is ignored).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float ndcX = position.x / PixelWidth * 2f - 1f;
            float ndcY = position.y / PixelHeight * 2f - 1f;
            float tan = TanHalfFov;
            var local = new Vector3(ndcX * tan * aspect, ndcY * tan, 1f);
            Transform t = transform;
            Vector3 origin = t.position + t.rotation * (local * nearClipPlane);
            return new Ray(origin, (t.rotation * local).normalized);
        }

        internal override void OnComponentAdded()
        {
            s_cameras.Add(this);
        }

        internal override void OnComponentRemoved()
        {
            s_cameras.Remove(this);
        }
    }
}
