// Stand-in for UnityEngine's legacy Input class (the pointer position, read from the Input System mouse).
using UnityEngine.InputSystem;

namespace UnityEngine
{
    /// <summary>Legacy input; the game only reads the pointer position.</summary>
    public static class Input
    {
        /// <summary>Pointer in screen pixels, origin bottom-left.</summary>
        public static Vector3 mousePosition
        {
            get
            {
                Vector2 p = Mouse.current.position.ReadValue();
                return new Vector3(p.x, p.y, 0f);
            }
        }
    }
}
