// Stand-in for UnityEngine's Light: a holder of light settings.
namespace UnityEngine
{
    /// <summary>Shape of a light.</summary>
    public enum LightType
    {
        Directional = 1,
        Point = 2
    }

    /// <summary>Shadows a light casts.</summary>
    public enum LightShadows
    {
        None = 0,
        Soft = 2
    }

    /// <summary>A light source; keeps what is set.</summary>
    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;

        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        public float range { get; set; } = 10f;

        public LightShadows shadows { get; set; } = LightShadows.None;
    }
}
