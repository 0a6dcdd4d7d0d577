// Stand-in for FishNet's NetworkBehaviour (the base of the game's networked scripts).
using System;
using System.Reflection;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using FishNet.Managing.Timing;
using FishNet.Object.Synchronizing;
using UnityEngine;

namespace FishNet.Object
{
    /// <summary>
    /// A script on a NetworkObject: network state, ownership and the start/stop callbacks the
    /// NetworkObject calls when it is spawned and despawned.
    /// </summary>
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        private NetworkObject _networkObject;

        /// <summary>The NetworkObject on this object or its nearest parent.</summary>
        public NetworkObject NetworkObject
        {
            get
            {
                if (_networkObject == null)
                {
                    _networkObject = GetComponentInParent<NetworkObject>();
                }

                return _networkObject;
            }
        }

        public NetworkManager NetworkManager => NetworkObject != null ? NetworkObject.NetworkManager : InstanceFinder.NetworkManager;

        public ServerManager ServerManager => NetworkManager != null ? NetworkManager.ServerManager : null;

        public ClientManager ClientManager => NetworkManager != null ? NetworkManager.ClientManager : null;

        public TimeManager TimeManager => NetworkManager != null ? NetworkManager.TimeManager : null;

        public bool IsServerStarted => NetworkManager != null && NetworkManager.IsServerStarted;

        public bool IsClientStarted => NetworkManager != null && NetworkManager.IsClientStarted;

        public bool IsHostStarted => NetworkManager != null && NetworkManager.IsHostStarted;

        /// <summary>True once the server has spawned this object.</summary>
        public bool IsServerInitialized => NetworkObject != null && NetworkObject.IsServerInitialized;

        /// <summary>True once this process's client has the object spawned.</summary>
        public bool IsClientInitialized => NetworkObject != null && NetworkObject.IsClientInitialized;

        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;

        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;

        /// <summary>The owning connection; an invalid one (ClientId -1) when nobody owns it.</summary>
        public NetworkConnection Owner => NetworkObject != null ? NetworkObject.Owner : NetworkConnection.Empty;

        public int OwnerId => Owner.ClientId;

        /// <summary>This process's client connection.</summary>
        public NetworkConnection LocalConnection => NetworkManager != null ? NetworkManager.ClientManager.Connection : NetworkConnection.Empty;

        /// <summary>Despawns this object (server only).</summary>
        public void Despawn()
        {
            if (NetworkObject != null && ServerManager != null)
            {
                ServerManager.Despawn(NetworkObject);
            }
        }

        /// <summary>Called once when the object is spawned, on the server or the client, whichever comes first.</summary>
        public virtual void OnStartNetwork()
        {
        }

        /// <summary>Called once when the object is despawned on both sides.</summary>
        public virtual void OnStopNetwork()
        {
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStopServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        /// <summary>Hands every SyncVar field of this behaviour its owner, so it knows its side.</summary>
        internal void BindSyncTypes()
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = GetType(); type != typeof(NetworkBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(flags))
                {
                    if (field.GetValue(this) is ISyncType syncType)
                    {
                        syncType.Bind(this);
                    }
                }
            }
        }
    }
}
