// Stand-in for the Input System's Mouse (one pointer, driven by InputHost).
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>The mouse; position in screen pixels with the origin bottom-left.</summary>
    public class Mouse
    {
        Mouse()
        {
            position.value = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        }

        public static Mouse current { get; } = new Mouse();

        public Vector2Control position { get; } = new Vector2Control();

        /// <summary>Movement since the last frame; zero in frames the host did not move it.</summary>
        public Vector2Control delta { get; } = new Vector2Control();

        /// <summary>Wheel movement of this frame.</summary>
        public Vector2Control scroll { get; } = new Vector2Control();

        public ButtonControl leftButton { get; } = new ButtonControl();

        public ButtonControl rightButton { get; } = new ButtonControl();

        public ButtonControl middleButton { get; } = new ButtonControl();

        public ButtonControl forwardButton { get; } = new ButtonControl();

        public ButtonControl backButton { get; } = new ButtonControl();

        /// <summary>Moves the pointer without a delta.</summary>
        public void WarpCursorPosition(Vector2 position)
        {
            this.position.value = position;
        }

        internal void Advance()
        {
            leftButton.Advance();
            rightButton.Advance();
            middleButton.Advance();
            forwardButton.Advance();
            backButton.Advance();
        }
    }
}
