// Stand-in for FishNet's NetworkTransform (keeps an object's pose in step across the network).
using FishNet.Managing;
using FishNet.Object;
using UnityEngine;

namespace FishNet.Component.Transforming
{
    /// <summary>
    /// The pose sync settings the game tunes, and the sync itself, once a tick: an owned object's
    /// owner sends its pose to the server, which takes it and passes it on to the other clients
    /// (and to the owner only when told to); whatever the server moves itself (an unowned object,
    /// a teleport) goes to every client, the owner included. Receivers show the pose at once.
    /// </summary>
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

        private uint _lastTick;
        private float[] _sentPose;
        private float[] _ownerPose;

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

        /// <summary>The spawn pose is already known everywhere: only later moves are sent.</summary>
        public override void OnStartServer()
        {
            _sentPose = NetMessage.PoseOf(transform);
            _ownerPose = _sentPose;
        }

        public override void OnStartClient()
        {
            _sentPose = NetMessage.PoseOf(transform);
        }

        private void LateUpdate()
        {
            if (!IsSpawned || TimeManager.LocalTick == _lastTick)
            {
                return;
            }

            _lastTick = TimeManager.LocalTick;
            float[] pose = NetMessage.PoseOf(transform);
            if (SamePose(pose, _sentPose))
            {
                return;
            }

            NetMessage message = new NetMessage { Kind = NetMessage.PoseKind, Id = NetworkObject.ObjectId, Pose = pose };
            if (IsServerInitialized)
            {
                // A pose the owner did not send is the server's own move: the owner gets it too.
                bool toOwner = _sendToOwner || !SamePose(pose, _ownerPose);
                ServerManager.SendToRemotes(message, toOwner ? null : Owner);
                _ownerPose = toOwner ? pose : _ownerPose;
            }
            else if (IsOwner)
            {
                ClientManager.Send(message);
            }

            _sentPose = pose;
        }

        /// <summary>Server: the owner's pose.</summary>
        internal void ApplyOwnerPose(float[] pose)
        {
            _ownerPose = pose;
            Apply(pose);
        }

        /// <summary>Client: the pose the server sent; not sent back.</summary>
        internal void ApplyServerPose(float[] pose)
        {
            _sentPose = pose;
            Apply(pose);
        }

        /// <summary>Moves the object, with its CharacterController off so the move is not undone.</summary>
        private void Apply(float[] pose)
        {
            CharacterController controller = GetComponent<CharacterController>();
            bool wasEnabled = controller != null && controller.enabled;
            if (wasEnabled)
            {
                controller.enabled = false;
            }

            transform.SetPositionAndRotation(NetMessage.PositionOf(pose), NetMessage.RotationOf(pose));
            Physics.SyncTransforms();
            if (wasEnabled)
            {
                controller.enabled = true;
            }
        }

        private static bool SamePose(float[] a, float[] b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }

            for (int i = 0; i < a.Length; i++)
            {
                if (Mathf.Abs(a[i] - b[i]) > 0.0001f)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
