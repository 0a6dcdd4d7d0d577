// Stand-in for FishNet's ClientManager (client start/stop, the local connection and broadcasts).
using System;
using System.Collections.Generic;
using FishNet.Broadcast;
using FishNet.Component.Transforming;
using FishNet.Connection;
using FishNet.Managing.Server;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;

namespace FishNet.Managing.Client
{
    /// <summary>
    /// The client side of a NetworkManager: follows the transport's client state, holds this
    /// client's connection, dispatches broadcasts sent by the server and, on a remote client,
    /// keeps the objects the server spawned in step with what the server sends.
    /// </summary>
    public sealed class ClientManager : MonoBehaviour
    {
        private readonly Dictionary<Type, Delegate> _broadcastHandlers = new Dictionary<Type, Delegate>();
        private readonly Dictionary<string, Action<string>> _broadcastReaders = new Dictionary<string, Action<string>>();
        private readonly Dictionary<int, NetworkConnection> _otherClients = new Dictionary<int, NetworkConnection>();
        private LocalConnectionState _state = LocalConnectionState.Stopped;
        private NetworkManager _networkManager;

        public event Action<ClientConnectionStateArgs> OnClientConnectionState;

        /// <summary>True while the client is connected.</summary>
        public bool Started => _state == LocalConnectionState.Started;

        /// <summary>This client's connection; an invalid one while not connected.</summary>
        public NetworkConnection Connection { get; private set; } = NetworkConnection.Empty;

        /// <summary>The objects a remote server spawned on this client, by object id.</summary>
        internal Dictionary<int, NetworkObject> Objects { get; } = new Dictionary<int, NetworkObject>();

        private NetworkManager NetworkManager =>
            _networkManager != null ? _networkManager : _networkManager = GetComponent<NetworkManager>();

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
            _broadcastReaders[typeof(T).FullName] = json => HandleBroadcast((T)NetJson.Read(json, typeof(T)), Channel.Reliable);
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

            if (NetworkManager.IsServerStarted)
            {
                NetworkConnection sender = Connection;
                ServerManager server = NetworkManager.ServerManager;
                NetworkManager.EnqueueLocal(() => server.HandleBroadcast(sender, message, channel));
            }
            else
            {
                Send(new NetMessage { Kind = NetMessage.Broadcast, Name = typeof(T).FullName, Data = NetJson.Write(message, typeof(T)) });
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

        /// <summary>Sends a message to a remote server.</summary>
        internal void Send(NetMessage message)
        {
            if (Started && !NetworkManager.IsServerStarted)
            {
                NetworkManager.TransportManager.Transport.SendToServer(NetJson.Encode(message));
            }
        }

        /// <summary>The connection with the given client id as this client knows it: its own, or another client's.</summary>
        internal NetworkConnection ConnectionOf(int clientId)
        {
            if (clientId < 0)
            {
                return NetworkConnection.Empty;
            }

            if (clientId == Connection.ClientId)
            {
                return Connection;
            }

            if (!_otherClients.TryGetValue(clientId, out NetworkConnection connection))
            {
                connection = new NetworkConnection(NetworkManager, clientId);
                _otherClients[clientId] = connection;
            }

            return connection;
        }

        /// <summary>
        /// The transport's client state. On the host the connection is the server's own record of
        /// this client, and the objects the server has spawned start on this client too. A remote
        /// client is started once the server's welcome gives it its id.
        /// </summary>
        internal void HandleClientConnectionState(ClientConnectionStateArgs args)
        {
            if (args.ConnectionState == LocalConnectionState.Started)
            {
                ServerManager server = NetworkManager.ServerManager;
                int hostId = NetworkManager.TransportManager.Transport.ClientHostId;
                if (hostId < 0 || !server.Clients.TryGetValue(hostId, out NetworkConnection own))
                {
                    return;
                }

                _state = LocalConnectionState.Started;
                Connection = own;
                foreach (NetworkObject nob in new List<NetworkObject>(server.Objects.Spawned.Values))
                {
                    nob.InitializeClient(NetworkManager, nob.ObjectId, nob.Owner);
                }
            }
            else if (args.ConnectionState == LocalConnectionState.Stopped)
            {
                _state = LocalConnectionState.Stopped;
                foreach (NetworkObject nob in new List<NetworkObject>(NetworkManager.ServerManager.Objects.Spawned.Values))
                {
                    nob.DeinitializeClient();
                }

                // What a remote server spawned here goes with the connection.
                foreach (NetworkObject nob in new List<NetworkObject>(Objects.Values))
                {
                    if (nob != null)
                    {
                        nob.DeinitializeClient();
                        Destroy(nob.gameObject);
                    }
                }

                Objects.Clear();
                _otherClients.Clear();
                Connection.IsActive = false;
                Connection = NetworkConnection.Empty;
            }
            else
            {
                _state = args.ConnectionState;
            }

            OnClientConnectionState?.Invoke(args);
        }

        /// <summary>A message from the remote server.</summary>
        internal void HandleData(byte[] data)
        {
            NetMessage message = NetJson.Decode(data);
            switch (message.Kind)
            {
                case NetMessage.Welcome:
                    Connection = new NetworkConnection(NetworkManager, message.Id);
                    NetworkManager.TimeManager.SetStart(message.Start);
                    _state = LocalConnectionState.Started;
                    OnClientConnectionState?.Invoke(new ClientConnectionStateArgs(LocalConnectionState.Started));
                    break;
                case NetMessage.Scenes:
                    NetworkManager.SceneManager.LoadGlobalScenesAsClient(message.Items, message.Name);
                    break;
                case NetMessage.Broadcast:
                    if (_broadcastReaders.TryGetValue(message.Name, out Action<string> read))
                    {
                        read(message.Data);
                    }

                    break;
                case NetMessage.Spawn:
                    SpawnFromServer(message);
                    break;
                case NetMessage.Despawn:
                    if (Objects.TryGetValue(message.Id, out NetworkObject gone))
                    {
                        Objects.Remove(message.Id);
                        if (gone != null)
                        {
                            gone.DeinitializeClient();
                            Destroy(gone.gameObject);
                        }
                    }

                    break;
                default:
                    if (Objects.TryGetValue(message.Id, out NetworkObject nob) && nob != null)
                    {
                        HandleObjectMessage(nob, message);
                    }

                    break;
            }
        }

        private void HandleObjectMessage(NetworkObject nob, NetMessage message)
        {
            if (message.Kind == NetMessage.Sync)
            {
                nob.Behaviour(message.Behaviour)?.ApplySyncValue(message.Index, message.Data);
            }
            else if (message.Kind == NetMessage.Rpc)
            {
                nob.Behaviour(message.Behaviour)?.RunRpc(message.Name, message.Items, Connection);
            }
            else if (message.Kind == NetMessage.PoseKind)
            {
                nob.GetComponent<NetworkTransform>()?.ApplyServerPose(message.Pose);
            }
        }

        /// <summary>
        /// Rebuilds an object the server spawned: a new GameObject with its name and pose, the same
        /// FishNet components and NetworkBehaviours, the SyncVar values, then starts it here.
        /// </summary>
        private void SpawnFromServer(NetMessage message)
        {
            if (Objects.ContainsKey(message.Id))
            {
                return;
            }

            GameObject go = new GameObject(message.Name);
            go.transform.SetPositionAndRotation(NetMessage.PositionOf(message.Pose), NetMessage.RotationOf(message.Pose));
            foreach (string typeName in message.Items)
            {
                Type type = NetJson.FindType(typeName);
                if (type == null)
                {
                    Debug.LogError($"[FishNet] Spawn {message.Name}: no type {typeName}.");
                    continue;
                }

                if (go.GetComponent(type) == null)
                {
                    go.AddComponent(type);
                }
            }

            NetworkObject nob = go.GetComponent<NetworkObject>();
            Objects[message.Id] = nob;
            nob.ReadSyncValues(message.SyncValues);
            nob.InitializeClient(NetworkManager, message.Id, ConnectionOf(message.Owner));
        }
    }
}
