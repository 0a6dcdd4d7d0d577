// Stand-in for UnityEngine's Font, HorizontalWrapMode and VerticalWrapMode (text settings held by uGUI Text; no glyphs).
namespace UnityEngine
{
    /// <summary>A font asset, held by name only.</summary>
    public class Font : Object
    {
    }

    public enum HorizontalWrapMode
    {
        Wrap,
        Overflow
    }

    public enum VerticalWrapMode
    {
        Truncate,
        Overflow
    }
}
