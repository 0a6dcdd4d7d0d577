// Stand-in for FishNet's ServerManager (server start/stop, connections, spawning and broadcasts).
using System;
using System.Collections.Generic;
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Managing.Client;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;

namespace FishNet.Managing.Server
{
    /// <summary>
    /// The server side of a NetworkManager: follows the transport's server state, keeps a
    /// NetworkConnection per connected client, spawns and despawns NetworkObjects and dispatches
    /// broadcasts sent by clients.
    /// </summary>
    public sealed class ServerManager : MonoBehaviour
    {
        private readonly Dictionary<Type, Delegate> _broadcastHandlers = new Dictionary<Type, Delegate>();
        private LocalConnectionState _state = LocalConnectionState.Stopped;
        private int _nextObjectId;
        private NetworkManager _networkManager;

        public event Action<ServerConnectionStateArgs> OnServerConnectionState;

        public event Action<NetworkConnection, RemoteConnectionStateArgs> OnRemoteConnectionState;

        /// <summary>True while the server is running.</summary>
        public bool Started => _state == LocalConnectionState.Started;

        /// <summary>Connected clients by client id.</summary>
        public Dictionary<int, NetworkConnection> Clients { get; } = new Dictionary<int, NetworkConnection>();

        public ServerObjects Objects { get; } = new ServerObjects();

        private NetworkManager NetworkManager
        {
            get
            {
                if (_networkManager == null)
                {
                    _networkManager = GetComponent<NetworkManager>();
                }

                return _networkManager;
            }
        }

        public bool StartConnection()
        {
            return NetworkManager.TransportManager.Transport.StartConnection(true);
        }

        public bool StopConnection(bool sendDisconnectMessage)
        {
            return NetworkManager.TransportManager.Transport.StopConnection(true);
        }

        public void Spawn(GameObject go, NetworkConnection ownerConnection = null)
        {
            NetworkObject nob = go != null ? go.GetComponent<NetworkObject>() : null;
            if (nob == null)
            {
                Debug.LogError("[FishNet] Spawn: the object has no NetworkObject.");
                return;
            }

            Spawn(nob, ownerConnection);
        }

        /// <summary>
        /// Gives the object an id and owner and starts it on the server; the host's own client
        /// starts it at once.
        /// </summary>
        public void Spawn(NetworkObject nob, NetworkConnection ownerConnection = null)
        {
            if (!Started)
            {
                Debug.LogWarning("[FishNet] Spawn: the server is not started.");
                return;
            }

            if (nob == null || nob.IsServerInitialized)
            {
                return;
            }

            int objectId = _nextObjectId++;
            NetworkConnection owner = ownerConnection ?? NetworkConnection.Empty;
            Objects.Spawned[objectId] = nob;
            nob.InitializeServer(NetworkManager, objectId, owner);
            if (NetworkManager.IsClientStarted)
            {
                nob.InitializeClient(NetworkManager, objectId, owner);
            }
        }

        public void Despawn(GameObject go)
        {
            NetworkObject nob = go != null ? go.GetComponent<NetworkObject>() : null;
            if (nob != null)
            {
                Despawn(nob);
            }
        }

        /// <summary>Stops the object on the host's client and the server, then destroys it.</summary>
        public void Despawn(NetworkObject nob)
        {
            if (nob == null || !nob.IsServerInitialized)
            {
                return;
            }

            Objects.Spawned.Remove(nob.ObjectId);
            nob.DeinitializeClient();
            nob.DeinitializeServer();
            Destroy(nob.gameObject);
        }

        public void RegisterBroadcast<T>(Action<NetworkConnection, T, Channel> handler, bool requireAuthentication = true)
            where T : struct, IBroadcast
        {
            _broadcastHandlers.TryGetValue(typeof(T), out Delegate existing);
            _broadcastHandlers[typeof(T)] = Delegate.Combine(existing, handler);
        }

        public void UnregisterBroadcast<T>(Action<NetworkConnection, T, Channel> handler) where T : struct, IBroadcast
        {
            if (_broadcastHandlers.TryGetValue(typeof(T), out Delegate existing))
            {
                _broadcastHandlers[typeof(T)] = Delegate.Remove(existing, handler);
            }
        }

        /// <summary>Sends a broadcast to one client.</summary>
        public void Broadcast<T>(NetworkConnection connection, T message, bool requireAuthenticated = true,
            Channel channel = Channel.Reliable) where T : struct, IBroadcast
        {
            if (!Started || connection == null || !connection.IsActive)
            {
                return;
            }

            // Only the host's own client is reached for now; remote clients get it through the transport.
            if (connection.IsLocalClient)
            {
                ClientManager client = NetworkManager.ClientManager;
                NetworkManager.EnqueueLocal(() => client.HandleBroadcast(message, channel));
            }
        }

        /// <summary>Sends a broadcast to every connected client.</summary>
        public void Broadcast<T>(T message, bool requireAuthenticated = true, Channel channel = Channel.Reliable)
            where T : struct, IBroadcast
        {
            foreach (NetworkConnection connection in new List<NetworkConnection>(Clients.Values))
            {
                Broadcast(connection, message, requireAuthenticated, channel);
            }
        }

        /// <summary>Calls the handlers registered for a broadcast a client sent.</summary>
        internal void HandleBroadcast<T>(NetworkConnection connection, T message, Channel channel)
        {
            if (_broadcastHandlers.TryGetValue(typeof(T), out Delegate handlers) && handlers != null)
            {
                ((Action<NetworkConnection, T, Channel>)handlers)(connection, message, channel);
            }
        }

        /// <summary>The transport's server state; a stopped server despawns everything it spawned.</summary>
        internal void HandleServerConnectionState(ServerConnectionStateArgs args)
        {
            _state = args.ConnectionState;
            if (_state == LocalConnectionState.Stopped)
            {
                foreach (NetworkObject nob in new List<NetworkObject>(Objects.Spawned.Values))
                {
                    Despawn(nob);
                }

                Objects.Spawned.Clear();
                Clients.Clear();
            }

            OnServerConnectionState?.Invoke(args);
        }

        /// <summary>
        /// A client connected or left. A leaving client's objects are despawned.
        /// </summary>
        internal void HandleRemoteConnectionState(RemoteConnectionStateArgs args)
        {
            NetworkConnection connection;
            if (args.ConnectionState == RemoteConnectionState.Started)
            {
                connection = new NetworkConnection(NetworkManager, args.ConnectionId);
                Clients[args.ConnectionId] = connection;
            }
            else
            {
                if (!Clients.TryGetValue(args.ConnectionId, out connection))
                {
                    return;
                }

                Clients.Remove(args.ConnectionId);
                foreach (NetworkObject nob in new List<NetworkObject>(Objects.Spawned.Values))
                {
                    if (nob.Owner == connection)
                    {
                        Despawn(nob);
                    }
                }

                connection.IsActive = false;
            }

            OnRemoteConnectionState?.Invoke(connection, args);
        }
    }
}
