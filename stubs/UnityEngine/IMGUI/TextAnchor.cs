// Stand-in for UnityEngine's TextAnchor (text alignment values the game sets).
namespace UnityEngine
{
    /// <summary>Where text sits inside its rect.</summary>
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }
}
