// Stand-in for UnityEngine's GUIStyleState (per-state text color of a GUIStyle).
namespace UnityEngine
{
    /// <summary>How a GUIStyle looks in one state (normal, hover, active).</summary>
    public class GUIStyleState
    {
        public Color textColor = Color.white;

        internal GUIStyleState Copy()
        {
            return new GUIStyleState { textColor = textColor };
        }
    }
}
