// Stand-in for UnityEngine's HorizontalWrapMode and VerticalWrapMode (text settings held by uGUI Text).
namespace UnityEngine
{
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
