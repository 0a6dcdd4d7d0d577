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
        internal void InitializeServer(NetworkManager networkManager, int objectId, NetworkConnection owner) =>
            Initialize(networkManager, objectId, owner, true);

        /// <summary>Started on a client: OnStartNetwork (unless the server side started first), then OnStartClient.</summary>
        internal void InitializeClient(NetworkManager networkManager, int objectId, NetworkConnection owner)
        {
            if (!IsClientInitialized)
                Initialize(networkManager, objectId, owner, false);
        }

        void Initialize(NetworkManager networkManager, int objectId, NetworkConnection owner, bool asServer)
        {
            bool first = !IsSpawned;
            Prepare(networkManager, objectId, owner);
            if (asServer)
                IsServerInitialized = true;
            else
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
                if (asServer)
                    behaviour.OnStartServer();
                else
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
            for (int i = 0; i < _behaviours.Length; i++)
            {
                _behaviours[i].BindSyncTypes(i);
            }
        }

        /// <summary>The NetworkBehaviour at an index (the order of the components on both sides), or null.</summary>
        internal NetworkBehaviour Behaviour(int index)
        {
            return index >= 0 && index < _behaviours.Length ? _behaviours[index] : null;
        }

        /// <summary>Each behaviour's SyncVar values, for the spawn message.</summary>
        internal string[][] WriteSyncValues()
        {
            string[][] values = new string[_behaviours.Length][];
            for (int i = 0; i < _behaviours.Length; i++)
            {
                values[i] = _behaviours[i].WriteSyncValues();
            }

            return values;
        }

        /// <summary>Takes the values a spawn message carries, before the object starts on this client.</summary>
        internal void ReadSyncValues(string[][] values)
        {
            NetworkBehaviour[] behaviours = GetComponentsInChildren<NetworkBehaviour>(true);
            for (int i = 0; i < behaviours.Length && values != null && i < values.Length; i++)
            {
                behaviours[i].ReadSyncValues(values[i]);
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

            if (_networkManager != null && _networkManager.ClientManager.Objects.TryGetValue(ObjectId, out NetworkObject known)
                && ReferenceEquals(known, this))
            {
                _networkManager.ClientManager.Objects.Remove(ObjectId);
            }

            DeinitializeClient();
            DeinitializeServer();
        }
    }
}
