// Stand-in for UnityEngine's GUISkin (the default label, button and box styles).
namespace UnityEngine
{
    /// <summary>The default IMGUI styles the game copies from.</summary>
    public class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle { alignment = TextAnchor.UpperLeft, wordWrap = true };

        public GUIStyle button { get; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };

        public GUIStyle box { get; } = new GUIStyle { alignment = TextAnchor.UpperCenter };
    }
}
