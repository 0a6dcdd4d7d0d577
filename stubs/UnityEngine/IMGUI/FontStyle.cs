// Stand-in for UnityEngine's FontStyle (font style values the game sets).
namespace UnityEngine
{
    /// <summary>Font style of a text.</summary>
    public enum FontStyle
    {
        Normal,
        Bold
    }
}
