// Stand-in for UnityEngine's GUI (immediate-mode controls, recorded by GUIHost instead of drawn).
namespace UnityEngine
{
    /// <summary>
    /// IMGUI controls. Each call is recorded as part of the frame's "screen" (GUIHost); Button and
    /// Toggle react to host clicks and to the mouse, TextField to host typing.
    /// </summary>
    public static class GUI
    {
        static GUISkin s_skin;

        /// <summary>Tint of every control (held).</summary>
        public static Color color { get; set; } = Color.white;

        /// <summary>Background tint of buttons and boxes (held).</summary>
        public static Color backgroundColor { get; set; } = Color.white;

        /// <summary>When false, controls are drawn but do not react.</summary>
        public static bool enabled { get; set; } = true;

        public static GUISkin skin
        {
            get { return s_skin ?? (s_skin = new GUISkin()); }
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            GUIHost.Add("Label", position, text);
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
            GUIHost.Add("Box", position, text);
        }

        public static bool Button(Rect position, string text)
        {
            return GUIHost.Clickable("Button", position, text, false);
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return GUIHost.Clickable("Button", position, text, false);
        }

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            return GUIHost.Clickable("Button", position, content.text, false);
        }

        /// <summary>Returns the flipped value in the frame the toggle is clicked.</summary>
        public static bool Toggle(Rect position, bool value, string text)
        {
            return GUIHost.Clickable("Toggle", position, text, value) ? !value : value;
        }

        /// <summary>Returns the text with the host's typed text added when this field takes it.</summary>
        public static string TextField(Rect position, string text, int maxLength)
        {
            return GUIHost.TextField(position, text, maxLength);
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            GUIHost.Add("Texture", position, "");
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
        {
            GUIHost.Add("Texture", position, "");
        }

        /// <summary>Opens a scroll view: later controls are placed relative to it, moved by the scroll.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            GUIHost.PushScrollView(position, scrollPosition);
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            GUIHost.PopScrollView();
        }

        /// <summary>Names the next control, for FocusControl.</summary>
        public static void SetNextControlName(string name)
        {
            GUIHost.NextControlName = name;
        }

        /// <summary>Gives keyboard focus to the control of that name (the host's typing goes there).</summary>
        public static void FocusControl(string name)
        {
            GUIHost.Focus(name);
        }
    }
}
