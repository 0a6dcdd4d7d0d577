// Stand-in for UnityEngine's Event and EventType (the IMGUI event of the current OnGUI pass).
namespace UnityEngine
{
    /// <summary>Kind of an IMGUI event.</summary>
    public enum EventType
    {
        MouseDown,
        MouseUp,
        MouseDrag,
        Repaint,
        Used
    }

    /// <summary>
    /// The event an OnGUI pass handles. There is one pass a frame: a mouse press, release or drag
    /// of that frame (from the Input System mouse) makes it MouseDown, MouseUp or MouseDrag,
    /// otherwise it is Repaint. Null outside OnGUI.
    /// </summary>
    public class Event
    {
        /// <summary>The event of the running OnGUI pass; null outside OnGUI.</summary>
        public static Event current { get; internal set; }

        internal Vector2 screenMousePosition;

        public EventType type { get; internal set; }

        /// <summary>Mouse button of a mouse event: 0 left, 1 right, 2 middle.</summary>
        public int button { get; internal set; }

        /// <summary>Pointer in GUI space (origin top-left), local to the open scroll views.</summary>
        public Vector2 mousePosition
        {
            get { return screenMousePosition - GUIHost.Offset; }
        }

        /// <summary>Marks the event handled; later controls see EventType.Used.</summary>
        public void Use()
        {
            type = EventType.Used;
        }
    }
}
