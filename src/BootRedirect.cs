using UnityEngine;

/// <summary>
/// Sends the player to character select when a gameplay scene is entered
/// without matching session state.
/// </summary>
public class BootRedirect : MonoBehaviour
{
    private void Awake()
    {
        // Gameplay scenes can be entered directly during editor play/debugging.
        // If session state is missing or mismatched, route through character select.
        if (SceneFlow.IsArena)
        {
            var session = GameSession.Ensure();
            // An arena entered without the arena instance or a chosen class is routed back through
            // character select.
            if (session.CurrentInstance != InstanceType.Arena || !session.ClassChosen)
            {
                SceneFlow.LoadCharacterSelect();
            }
            return;
        }

        // Hub and character select can start without session checks.
        if (SceneFlow.IsHub || SceneFlow.IsCharacterSelect)
        {
            return;
        }

        // Unknown starting scene.
        SceneFlow.LoadCharacterSelect();
    }
}
