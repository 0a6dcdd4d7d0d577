// Stand-in for UnityEngine's RenderSettings, QualitySettings, DynamicGI and UnityEngine.Rendering enums: setting holders.
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    /// <summary>Where ambient light comes from.</summary>
    public enum AmbientMode
    {
        Skybox = 0,
        Trilight = 1
    }

    /// <summary>Whether a renderer casts shadows.</summary>
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }

    /// <summary>Blend factors, set as shader floats.</summary>
    public enum BlendMode
    {
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }
}

namespace UnityEngine
{
    /// <summary>How fog thickens with distance.</summary>
    public enum FogMode
    {
        ExponentialSquared = 3
    }

    /// <summary>Scene-wide lighting and fog settings.</summary>
    public static class RenderSettings
    {
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;

        public static Color ambientSkyColor { get; set; }

        public static Color ambientEquatorColor { get; set; }

        public static Color ambientGroundColor { get; set; }

        public static bool fog { get; set; }

        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;

        public static float fogDensity { get; set; } = 0.01f;

        public static Color fogColor { get; set; }

        public static float reflectionIntensity { get; set; } = 1f;

        public static Material skybox { get; set; }
    }

    /// <summary>Quality settings.</summary>
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    /// <summary>Global illumination; nothing to refresh here.</summary>
    public static class DynamicGI
    {
        public static void UpdateEnvironment()
        {
        }
    }
}
