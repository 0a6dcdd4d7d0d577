// Stand-in for FishNet's NetworkObject (the component that makes an object networked).
using FishNet.Connection;
using FishNet.Managing;
using UnityEngine;

namespace FishNet.Object
{
    /// <summary>
    /// Identity, owner and spawn state of a networked object; starts and stops the
    /// NetworkBehaviours on it and its children.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class NetworkObject : MonoBehaviour
    {
        private NetworkManager _networkManager;
        private NetworkBehaviour[] _behaviours = new NetworkBehaviour[0];

        /// <summary>The id the server gave it when spawning; -1 before.</summary>
        public int ObjectId { get; private set; } = -1;

        public NetworkConnection Owner { get; private set; } = NetworkConnection.Empty;

        /// <summary>True on the owning client.</summary>
        public bool IsOwner => IsClientInitialized && Owner.IsLocalClient;

        public bool IsSpawned => IsServerInitialized || IsClientInitialized;

        public bool IsServerInitialized { get; private set; }

        public bool IsClientInitialized { get; private set; }

        /// <summary>The manager that spawned it, else the running one.</summary>
        internal NetworkManager NetworkManager => _networkManager != null ? _networkManager : InstanceFinder.NetworkManager;

        /// <summary>Started by the server: OnStartNetwork (unless the client side started first), then OnStartServer.</summary>
        internal void InitializeServer(NetworkManager networkManager, int objectId, NetworkConnection owner)
        {
            bool first = !IsSpawned;
            Prepare(networkManager, objectId, owner);
            IsServerInitialized = true;
            if (first)
            {
                foreach (NetworkBehaviour behaviour in _behaviours)
                {
                    behaviour.OnStartNetwork();
                }
            }

            foreach (NetworkBehaviour behaviour in _behaviours)
            {
                behaviour.OnStartServer();
            }
        }

        /// <summary>Started on a client: OnStartNetwork (unless the server side started first), then OnStartClient.</summary>
        internal void InitializeClient(NetworkManager networkManager, int objectId, NetworkConnection owner)
        {
            if (IsClientInitialized)
            {
                return;
            }

            bool first = !IsSpawned;
            Prepare(networkManager, objectId, owner);
            IsClientInitialized = true;
            if (first)
            {
                foreach (NetworkBehaviour behaviour in _behaviours)
                {
                    behaviour.OnStartNetwork();
                }
            }

            foreach (NetworkBehaviour behaviour in _behaviours)
            {
                behaviour.OnStartClient();
            }
        }

        /// <summary>Stops the client side; OnStopNetwork follows when the server side is stopped too.</summary>
        internal void DeinitializeClient()
        {
            if (!IsClientInitialized)
            {
                return;
            }

            IsClientInitialized = false;
            if (!IsServerInitialized)
            {
                foreach (NetworkBehaviour behaviour in _behaviours)
                {
                    behaviour.OnStopNetwork();
                }
            }
        }

        /// <summary>Stops the server side: OnStopServer, then OnStopNetwork when the client side is stopped too.</summary>
        internal void DeinitializeServer()
        {
            if (!IsServerInitialized)
            {
                return;
            }

            foreach (NetworkBehaviour behaviour in _behaviours)
            {
                behaviour.OnStopServer();
            }

            IsServerInitialized = false;
            if (!IsClientInitialized)
            {
                foreach (NetworkBehaviour behaviour in _behaviours)
                {
                    behaviour.OnStopNetwork();
                }
            }
        }

        private void Prepare(NetworkManager networkManager, int objectId, NetworkConnection owner)
        {
            if (IsSpawned)
            {
                return;
            }

            _networkManager = networkManager;
            ObjectId = objectId;
            Owner = owner ?? NetworkConnection.Empty;
            _behaviours = GetComponentsInChildren<NetworkBehaviour>(true);
            foreach (NetworkBehaviour behaviour in _behaviours)
            {
                behaviour.BindSyncTypes();
            }
        }

        /// <summary>An object destroyed while spawned (a scene unload, say) leaves the tables and stops.</summary>
        private void OnDestroy()
        {
            if (!IsSpawned)
            {
                return;
            }

            if (IsServerInitialized && _networkManager != null)
            {
                _networkManager.ServerManager.Objects.Spawned.Remove(ObjectId);
            }

            DeinitializeClient();
            DeinitializeServer();
        }
    }
}
