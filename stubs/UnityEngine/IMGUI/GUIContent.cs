// Stand-in for UnityEngine's GUIContent (the empty content the game passes to GUI.Button).
namespace UnityEngine
{
    /// <summary>Content of an IMGUI control; the game only uses the empty one.</summary>
    public class GUIContent
    {
        /// <summary>Empty content.</summary>
        public static GUIContent none { get; } = new GUIContent();

        internal string text = "";
    }
}
