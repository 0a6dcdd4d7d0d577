// Stand-in for FishNet's ClientManager (client start/stop, the local connection and broadcasts).
using System;
using System.Collections.Generic;
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Managing.Server;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;

namespace FishNet.Managing.Client
{
    /// <summary>
    /// The client side of a NetworkManager: follows the transport's client state, holds this
    /// client's connection and dispatches broadcasts sent by the server.
    /// </summary>
    public sealed class ClientManager : MonoBehaviour
    {
        private readonly Dictionary<Type, Delegate> _broadcastHandlers = new Dictionary<Type, Delegate>();
        private LocalConnectionState _state = LocalConnectionState.Stopped;
        private NetworkManager _networkManager;

        public event Action<ClientConnectionStateArgs> OnClientConnectionState;

        /// <summary>True while the client is connected.</summary>
        public bool Started => _state == LocalConnectionState.Started;

        /// <summary>This client's connection; an invalid one while not connected.</summary>
        public NetworkConnection Connection { get; private set; } = NetworkConnection.Empty;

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

        /// <summary>Connects to the address and port set on the transport.</summary>
        public bool StartConnection()
        {
            return NetworkManager.TransportManager.Transport.StartConnection(false);
        }

        public bool StartConnection(string address, ushort port)
        {
            Transport transport = NetworkManager.TransportManager.Transport;
            transport.SetClientAddress(address);
            transport.SetPort(port);
            return transport.StartConnection(false);
        }

        public bool StopConnection()
        {
            return NetworkManager.TransportManager.Transport.StopConnection(false);
        }

        public void RegisterBroadcast<T>(Action<T, Channel> handler) where T : struct, IBroadcast
        {
            _broadcastHandlers.TryGetValue(typeof(T), out Delegate existing);
            _broadcastHandlers[typeof(T)] = Delegate.Combine(existing, handler);
        }

        public void UnregisterBroadcast<T>(Action<T, Channel> handler) where T : struct, IBroadcast
        {
            if (_broadcastHandlers.TryGetValue(typeof(T), out Delegate existing))
            {
                _broadcastHandlers[typeof(T)] = Delegate.Remove(existing, handler);
            }
        }

        /// <summary>Sends a broadcast to the server.</summary>
        public void Broadcast<T>(T message, Channel channel = Channel.Reliable) where T : struct, IBroadcast
        {
            if (!Started)
            {
                Debug.LogWarning($"[FishNet] Broadcast {typeof(T).Name}: the client is not started.");
                return;
            }

            // Only the host's own server is reached for now; a remote server gets it through the transport.
            if (NetworkManager.IsServerStarted)
            {
                NetworkConnection sender = Connection;
                ServerManager server = NetworkManager.ServerManager;
                NetworkManager.EnqueueLocal(() => server.HandleBroadcast(sender, message, channel));
            }
        }

        /// <summary>Calls the handlers registered for a broadcast the server sent.</summary>
        internal void HandleBroadcast<T>(T message, Channel channel)
        {
            if (_broadcastHandlers.TryGetValue(typeof(T), out Delegate handlers) && handlers != null)
            {
                ((Action<T, Channel>)handlers)(message, channel);
            }
        }

        /// <summary>
        /// The transport's client state. On the host the connection is the server's own record of
        /// this client, and the objects the server has spawned start on this client too.
        /// </summary>
        internal void HandleClientConnectionState(ClientConnectionStateArgs args)
        {
            _state = args.ConnectionState;
            if (_state == LocalConnectionState.Started)
            {
                ServerManager server = NetworkManager.ServerManager;
                int hostId = NetworkManager.TransportManager.Transport.ClientHostId;
                if (hostId >= 0 && server.Clients.TryGetValue(hostId, out NetworkConnection own))
                {
                    Connection = own;
                    foreach (NetworkObject nob in new List<NetworkObject>(server.Objects.Spawned.Values))
                    {
                        nob.InitializeClient(NetworkManager, nob.ObjectId, nob.Owner);
                    }
                }
                else
                {
                    // A remote server tells the client its id once the transport carries messages;
                    // until then the connection stands as client 0.
                    Connection = new NetworkConnection(NetworkManager, 0);
                }
            }
            else if (_state == LocalConnectionState.Stopped)
            {
                foreach (NetworkObject nob in new List<NetworkObject>(NetworkManager.ServerManager.Objects.Spawned.Values))
                {
                    nob.DeinitializeClient();
                }

                Connection.IsActive = false;
                Connection = NetworkConnection.Empty;
            }

            OnClientConnectionState?.Invoke(args);
        }
    }
}
