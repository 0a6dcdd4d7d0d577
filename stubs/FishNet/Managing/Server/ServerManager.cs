// Stand-in for FishNet's ServerManager (server start/stop, connections, spawning and broadcasts).
using System;
using System.Collections.Generic;
using FishNet.Broadcast;
using FishNet.Component.Transforming;
using FishNet.Connection;
using FishNet.Managing.Client;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;

namespace FishNet.Managing.Server
{
    /// <summary>
    /// The server side of a NetworkManager: follows the transport's server state, keeps a
    /// NetworkConnection per connected client, spawns and despawns NetworkObjects, dispatches
    /// broadcasts sent by clients and sends remote clients what they need to follow the world.
    /// </summary>
    public sealed class ServerManager : MonoBehaviour
    {
        private readonly Dictionary<Type, Delegate> _broadcastHandlers = new Dictionary<Type, Delegate>();
        private readonly Dictionary<string, Action<NetworkConnection, string>> _broadcastReaders =
            new Dictionary<string, Action<NetworkConnection, string>>();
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

        private NetworkManager NetworkManager =>
            _networkManager != null ? _networkManager : _networkManager = GetComponent<NetworkManager>();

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
        /// starts it at once, remote clients rebuild it from the spawn message.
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

            SendToRemotes(SpawnMessage(nob), null);
        }

        /// <summary>
        /// What a client needs to rebuild the object: its name, its FishNet components and
        /// NetworkBehaviours by type, pose, owner and the current SyncVar values.
        /// </summary>
        private static NetMessage SpawnMessage(NetworkObject nob)
        {
            List<string> types = new List<string>();
            foreach (UnityEngine.Component component in nob.GetComponents<UnityEngine.Component>())
            {
                if (component is NetworkObject || component is NetworkBehaviour)
                {
                    types.Add(NetJson.TypeName(component.GetType()));
                }
            }

            return new NetMessage
            {
                Kind = NetMessage.Spawn,
                Id = nob.ObjectId,
                Owner = nob.Owner.ClientId,
                Name = nob.gameObject.name,
                Items = types.ToArray(),
                Pose = NetMessage.PoseOf(nob.transform),
                SyncValues = nob.WriteSyncValues()
            };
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
            SendToRemotes(new NetMessage { Kind = NetMessage.Despawn, Id = nob.ObjectId }, null);
            nob.DeinitializeClient();
            nob.DeinitializeServer();
            Destroy(nob.gameObject);
        }

        public void RegisterBroadcast<T>(Action<NetworkConnection, T, Channel> handler, bool requireAuthentication = true)
            where T : struct, IBroadcast
        {
            _broadcastHandlers.TryGetValue(typeof(T), out Delegate existing);
            _broadcastHandlers[typeof(T)] = Delegate.Combine(existing, handler);
            _broadcastReaders[typeof(T).FullName] = (connection, json) =>
                HandleBroadcast(connection, (T)NetJson.Read(json, typeof(T)), Channel.Reliable);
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

            if (connection.IsLocalClient)
            {
                ClientManager client = NetworkManager.ClientManager;
                NetworkManager.EnqueueLocal(() => client.HandleBroadcast(message, channel));
            }
            else
            {
                Send(connection, new NetMessage
                {
                    Kind = NetMessage.Broadcast,
                    Name = typeof(T).FullName,
                    Data = NetJson.Write(message, typeof(T))
                });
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

        /// <summary>Sends a message to a remote client; the host's own client never goes through the transport.</summary>
        internal void Send(NetworkConnection connection, NetMessage message)
        {
            if (Started && connection != null && connection.IsActive
                && connection.ClientId != NetworkManager.TransportManager.Transport.ClientHostId)
            {
                NetworkManager.TransportManager.Transport.SendToClient(connection.ClientId, NetJson.Encode(message));
            }
        }

        /// <summary>Sends a message to every remote client but one (null: all).</summary>
        internal void SendToRemotes(NetMessage message, NetworkConnection except)
        {
            foreach (NetworkConnection connection in Clients.Values)
            {
                if (connection != except)
                {
                    Send(connection, message);
                }
            }
        }

        /// <summary>A message from a remote client: a broadcast, a ServerRpc or its object's pose.</summary>
        internal void HandleData(int connectionId, byte[] data)
        {
            if (!Clients.TryGetValue(connectionId, out NetworkConnection sender))
            {
                return;
            }

            NetMessage message = NetJson.Decode(data);
            if (message.Kind == NetMessage.Broadcast)
            {
                if (_broadcastReaders.TryGetValue(message.Name, out Action<NetworkConnection, string> read))
                {
                    read(sender, message.Data);
                }

                return;
            }

            if (!Objects.Spawned.TryGetValue(message.Id, out NetworkObject nob) || nob == null)
            {
                return;
            }

            // Only the owner may call its object's ServerRpcs and move it.
            if (nob.Owner != sender)
            {
                Debug.LogWarning($"[FishNet] Client {connectionId} sent {message.Kind} for object {message.Id}, which it does not own.");
                return;
            }

            if (message.Kind == NetMessage.Rpc)
            {
                nob.Behaviour(message.Behaviour)?.RunRpc(message.Name, message.Items, sender);
            }
            else if (message.Kind == NetMessage.PoseKind)
            {
                nob.GetComponent<NetworkTransform>()?.ApplyOwnerPose(message.Pose);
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
        /// A client connected or left. A remote client is told its id, the server's start (tick 0), the
        /// global scenes and every spawned object; a leaving client's objects are despawned.
        /// </summary>
        internal void HandleRemoteConnectionState(RemoteConnectionStateArgs args)
        {
            NetworkConnection connection;
            if (args.ConnectionState == RemoteConnectionState.Started)
            {
                connection = new NetworkConnection(NetworkManager, args.ConnectionId);
                Clients[args.ConnectionId] = connection;
                Send(connection, new NetMessage { Kind = NetMessage.Welcome, Id = args.ConnectionId, Start = NetworkManager.TimeManager.StartUtcTicks });
                NetMessage scenes = NetworkManager.SceneManager.GlobalScenesMessage();
                if (scenes != null)
                {
                    Send(connection, scenes);
                }

                foreach (NetworkObject nob in Objects.Spawned.Values)
                {
                    Send(connection, SpawnMessage(nob));
                }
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
