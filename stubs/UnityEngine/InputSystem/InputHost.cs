// Stand-in for the devices behind the Input System: the host's keyboard and mouse driver.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Drives Keyboard.current and Mouse.current for the Player and tests. Every call takes effect at
    /// the next frame start (BeginFrame): a press is down from that frame, wasPressedThisFrame only in
    /// it, and wasReleasedThisFrame in the frame after the last held one. Names are Key names (any case,
    /// "1".."9"/"0" for the digit keys) or LeftButton, RightButton, MiddleButton, ForwardButton, BackButton.
    /// </summary>
    public static class InputHost
    {
        static bool s_moved;
        static Vector2 s_position;
        static float s_scroll;

        /// <summary>Presses for one frame; false for an unknown name.</summary>
        public static bool Press(string name)
        {
            return Hold(name, 1);
        }

        /// <summary>Holds for this many frames (holds of several controls overlap); false for an unknown name.</summary>
        public static bool Hold(string name, int frames)
        {
            ButtonControl control = Find(name);
            if (control == null)
            {
                return false;
            }
            control.Queue(frames);
            return true;
        }

        /// <summary>Moves the pointer (screen pixels, origin bottom-left); the move is that frame's delta.</summary>
        public static void SetMousePosition(float x, float y)
        {
            s_moved = true;
            s_position = new Vector2(x, y);
        }

        /// <summary>Wheel movement for one frame.</summary>
        public static void Scroll(float y)
        {
            s_scroll += y;
        }

        internal static void BeginFrame()
        {
            Keyboard.current.Advance();
            Mouse mouse = Mouse.current;
            mouse.Advance();
            Vector2 old = mouse.position.value;
            mouse.delta.value = s_moved ? new Vector2(s_position.x - old.x, s_position.y - old.y) : new Vector2(0f, 0f);
            if (s_moved)
            {
                mouse.position.value = s_position;
            }
            mouse.scroll.value = new Vector2(0f, s_scroll);
            s_moved = false;
            s_scroll = 0f;
        }

        static ButtonControl Find(string name)
        {
            Mouse mouse = Mouse.current;
            switch (name.ToLowerInvariant())
            {
                case "leftbutton": return mouse.leftButton;
                case "rightbutton": return mouse.rightButton;
                case "middlebutton": return mouse.middleButton;
                case "forwardbutton": return mouse.forwardButton;
                case "backbutton": return mouse.backButton;
            }
            if (name.Length == 1 && char.IsDigit(name[0]))
            {
                name = "Digit" + name;
            }
            if (name.Length == 0 || char.IsDigit(name[0]) || name[0] == '-' || name[0] == '+')
            {
                return null;
            }
            if (!Enum.TryParse(name, true, out Key key) || key == Key.None || !Enum.IsDefined(typeof(Key), key))
            {
                return null;
            }
            return Keyboard.current[key];
        }
    }
}
