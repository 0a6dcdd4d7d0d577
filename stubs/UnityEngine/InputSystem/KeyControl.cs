// Stand-in for the Input System's KeyControl (one keyboard key).
namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A keyboard key control.</summary>
    public class KeyControl : ButtonControl
    {
        internal KeyControl(Key key)
        {
            keyCode = key;
        }

        public Key keyCode { get; }
    }
}
