// Stand-in for what Unity's IMGUI would draw: one recorded control of a frame, for the host's screen.
namespace UnityEngine
{
    /// <summary>One IMGUI control drawn in a frame.</summary>
    public class GUIRecord
    {
        /// <summary>Label, Box, Button, Toggle, TextField or Texture.</summary>
        public string Kind { get; internal set; }

        /// <summary>Screen rect in GUI space (origin top-left, y down), scroll views applied.</summary>
        public Rect Rect { get; internal set; }

        /// <summary>
        /// The control's text. A Button or Toggle without text of its own shows the texts of the
        /// labels whose centre lies inside its rect.
        /// </summary>
        public string Text { get; internal set; }

        /// <summary>False when drawn while GUI.enabled was false.</summary>
        public bool Enabled { get; internal set; }

        /// <summary>Value of a Toggle as drawn.</summary>
        public bool On { get; internal set; }

        internal string OwnText;

        internal string Name;
    }
}
