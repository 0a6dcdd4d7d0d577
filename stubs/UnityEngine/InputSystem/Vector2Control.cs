// Stand-in for the Input System's Vector2Control (mouse position, delta, scroll).
namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A two-axis value.</summary>
    public class Vector2Control
    {
        internal Vector2 value;

        public Vector2 ReadValue()
        {
            return value;
        }
    }
}
