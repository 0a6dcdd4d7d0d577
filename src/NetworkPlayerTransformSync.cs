using FishNet.Component.Transforming;
using FishNet.Object;
using UnityEngine;

/// <summary>
/// Configures the player's NetworkTransform so the server pushes the body's
/// position out to observers.
/// </summary>
[DisallowMultipleComponent]
public class NetworkPlayerTransformSync : MonoBehaviour
{
    private void Start()
    {
        Apply();
    }

    /// <summary>
    /// Tunes the existing NetworkTransform on this object; does nothing if there is none.
    /// </summary>
    private void Apply()
    {
        // Same tuning as NetworkPlayerMotor.ConfigureNetworkTransform; the two must be kept
        // matching or whichever runs last wins.
        var nt = GetComponent<NetworkTransform>();
        if (nt == null)
        {
            return;
        }
        nt.enabled = true;

        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        var type = typeof(NetworkTransform);

        // No component-specific configuration.
        type.GetField("_componentConfiguration", flags)?.SetValue(nt,
            NetworkTransform.ComponentConfigurationType.Disabled);

        // Teleport off.
        type.GetField("_enableTeleport", flags)?.SetValue(nt, false);
        // Unused while teleport is off; kept large so enabling teleport does not snap on ordinary
        // moves.
        type.GetField("_teleportThreshold", flags)?.SetValue(nt, 100f);

        // Server pushes the transform to observers, not back to the owner.
        nt.SetSendToOwner(false);

        // One tick of interpolation buffer: smooth on observers at the cost of one tick of
        // latency.
        nt.SetInterpolation(1);
        nt.SetSynchronizeScale(false);
    }
}
