// Stand-in for the Input System's ButtonControl (a key or mouse button driven by InputHost).
namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A button: pressed state and its change in this frame.</summary>
    public class ButtonControl
    {
        int _pendingFrames;
        int _holdFrames;

        public bool isPressed { get; private set; }

        /// <summary>True only in the frame the press starts.</summary>
        public bool wasPressedThisFrame { get; private set; }

        /// <summary>True only in the frame after the last pressed frame.</summary>
        public bool wasReleasedThisFrame { get; private set; }

        /// <summary>Holds the button for this many frames from the next frame start.</summary>
        internal void Queue(int frames)
        {
            _pendingFrames = System.Math.Max(_pendingFrames, frames);
        }

        internal void Advance()
        {
            _holdFrames = System.Math.Max(_holdFrames, _pendingFrames);
            _pendingFrames = 0;
            bool was = isPressed;
            isPressed = _holdFrames > 0;
            if (_holdFrames > 0)
            {
                _holdFrames--;
            }
            wasPressedThisFrame = isPressed && !was;
            wasReleasedThisFrame = !isPressed && was;
        }
    }
}
