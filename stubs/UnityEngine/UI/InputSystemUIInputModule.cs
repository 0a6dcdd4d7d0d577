// Stand-in for the Input System's InputSystemUIInputModule (a holder; EventSystemHost does its work).
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    /// <summary>The Input System's uGUI input module (holder).</summary>
    public class InputSystemUIInputModule : BaseInputModule
    {
    }
}
