// Stand-in for FishNet's NetworkTransform (keeps an object's pose in step across the network).
using FishNet.Object;
using UnityEngine;

namespace FishNet.Component.Transforming
{
    /// <summary>The pose sync settings the game tunes: who receives the pose, interpolation, scale, teleport.</summary>
    [DisallowMultipleComponent]
    public class NetworkTransform : NetworkBehaviour
    {
        /// <summary>Which physics component the transform configures on the object.</summary>
        public enum ComponentConfigurationType
        {
            Disabled
        }

        [SerializeField] private ComponentConfigurationType _componentConfiguration = ComponentConfigurationType.Disabled;
        [SerializeField] private bool _enableTeleport;
        [SerializeField] private float _teleportThreshold = 1f;

        private bool _sendToOwner = true;
        private ushort _interpolation = 2;
        private bool _synchronizeScale = true;

        /// <summary>Whether the server sends the pose back to the owner too.</summary>
        public void SetSendToOwner(bool value)
        {
            _sendToOwner = value;
        }

        /// <summary>Ticks of pose buffered on receivers before they show it.</summary>
        public void SetInterpolation(ushort value)
        {
            _interpolation = value;
        }

        public void SetSynchronizeScale(bool value)
        {
            _synchronizeScale = value;
        }
    }
}
