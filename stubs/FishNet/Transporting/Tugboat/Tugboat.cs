// Stand-in for FishNet's Tugboat (the LiteNetLib transport).
using System.Collections.Generic;
using System.Net;
using LiteNetLib;
using UnityEngine;

namespace FishNet.Transporting.Tugboat
{
    /// <summary>
    /// Port, address and client cap, and the server/client states, over LiteNetLib on the loopback
    /// address. A client started in the process that runs the server is the host's own client: it
    /// joins that server directly, without a socket.
    /// </summary>
    public class Tugboat : Transport
    {
        /// <summary>
        /// Keeps a LiteNetLib server and client in step with the base Transport's state and data
        /// events, and adds the host's own client to the server as a connection id without a
        /// socket; stopping the server stops that host client first.
        /// </summary>
        private const string ConnectionKey = "ArenaPrototype";

        [SerializeField] private ushort _port = 7770;
        [SerializeField] private string _clientAddress = "127.0.0.1";
        [SerializeField] private int _maximumClients = 4095;

        private readonly List<int> _remoteIds = new List<int>();
        private readonly Dictionary<int, LiteNetPeer> _peers = new Dictionary<int, LiteNetPeer>();
        private LocalConnectionState _serverState = LocalConnectionState.Stopped;
        private LocalConnectionState _clientState = LocalConnectionState.Stopped;
        private int _nextConnectionId;
        private int _clientHostId = -1;
        private LiteNetManager _server;
        private LiteNetManager _client;
        private LiteNetPeer _serverPeer;

        internal override int ClientHostId => _clientHostId;

        public override void SetPort(ushort port)
        {
            _port = port;
        }

        public override void SetClientAddress(string address)
        {
            _clientAddress = address;
        }

        public void SetMaximumClients(int value)
        {
            _maximumClients = value;
        }

        internal override bool StartConnection(bool server)
        {
            return server ? StartServer() : StartClient();
        }

        internal override bool StopConnection(bool server)
        {
            return server ? StopServer() : StopClient();
        }

        internal override void SendToServer(byte[] data)
        {
            // Every message is sent reliable and ordered here, while FishNet's Tugboat picks the
            // delivery by channel and sends Unreliable messages unreliably.
            _serverPeer?.Send(data, DeliveryMethod.ReliableOrdered);
        }

        internal override void SendToClient(int connectionId, byte[] data)
        {
            if (_peers.TryGetValue(connectionId, out LiteNetPeer peer))
            {
                peer.Send(data, DeliveryMethod.ReliableOrdered);
            }
        }

        internal override void IterateIncoming()
        {
            _server?.PollEvents();
            _client?.PollEvents();
        }

        private bool StartServer()
        {
            if (_serverState != LocalConnectionState.Stopped)
            {
                return false;
            }

            SetServerState(LocalConnectionState.Starting);
            EventBasedLiteNetListener listener = new EventBasedLiteNetListener();
            listener.ConnectionRequestEvent += request =>
            {
                if (_remoteIds.Count < _maximumClients)
                {
                    request.AcceptIfKey(ConnectionKey);
                }
                else
                {
                    request.Reject();
                }
            };
            listener.PeerConnectedEvent += peer =>
            {
                int connectionId = _nextConnectionId++;
                peer.Tag = connectionId;
                _peers[connectionId] = peer;
                _remoteIds.Add(connectionId);
                HandleRemoteConnectionState(RemoteConnectionState.Started, connectionId);
            };
            listener.PeerDisconnectedEvent += (peer, info) =>
            {
                if (peer.Tag is int connectionId && _peers.Remove(connectionId))
                {
                    RemoveRemote(connectionId);
                }
            };
            listener.NetworkReceiveEvent += (peer, reader, method) =>
            {
                byte[] data = reader.GetRemainingBytes();
                reader.Recycle();
                if (peer.Tag is int connectionId)
                {
                    HandleServerReceived(connectionId, data);
                }
            };

            // Only the loopback address: the server is reachable from this machine alone.
            _server = new LiteNetManager(listener) { IPv6Enabled = false };
            if (!_server.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, _port))
            {
                Debug.LogError($"[Tugboat] Server could not listen on 127.0.0.1:{_port}.");
                _server = null;
                SetServerState(LocalConnectionState.Stopped);
                return false;
            }

            SetServerState(LocalConnectionState.Started);
            return true;
        }

        private bool StopServer()
        {
            if (_serverState == LocalConnectionState.Stopped)
            {
                return false;
            }

            SetServerState(LocalConnectionState.Stopping);
            // The host's own client cannot outlive its server.
            if (_clientHostId >= 0)
            {
                StopClient();
            }

            _server?.Stop(true);
            _server = null;
            _peers.Clear();
            foreach (int connectionId in new List<int>(_remoteIds))
            {
                RemoveRemote(connectionId);
            }

            SetServerState(LocalConnectionState.Stopped);
            return true;
        }

        private bool StartClient()
        {
            if (_clientState != LocalConnectionState.Stopped)
            {
                return false;
            }

            SetClientState(LocalConnectionState.Starting);
            if (_serverState == LocalConnectionState.Started)
            {
                _clientHostId = _nextConnectionId++;
                _remoteIds.Add(_clientHostId);
                HandleRemoteConnectionState(RemoteConnectionState.Started, _clientHostId);
                SetClientState(LocalConnectionState.Started);
                return true;
            }

            // Only loopback addresses are dialled; any other fails like an unreachable server.
            bool loopback = _clientAddress == "localhost"
                            || (IPAddress.TryParse(_clientAddress, out IPAddress address) && IPAddress.IsLoopback(address));
            // FishNet's Tugboat dials remote IPv4 or IPv6 servers and can bind its server to other
            // addresses, while this stub refuses any address that is not loopback.
            if (!loopback)
            {
                Debug.LogWarning($"[Tugboat] {_clientAddress} is not a loopback address; not connecting.");
                SetClientState(LocalConnectionState.Stopped);
                return false;
            }

            EventBasedLiteNetListener listener = new EventBasedLiteNetListener();
            listener.PeerConnectedEvent += peer =>
            {
                _serverPeer = peer;
                SetClientState(LocalConnectionState.Started);
            };
            listener.PeerDisconnectedEvent += (peer, info) => StopClient();
            listener.NetworkReceiveEvent += (peer, reader, method) =>
            {
                byte[] data = reader.GetRemainingBytes();
                reader.Recycle();
                HandleClientReceived(data);
            };

            _client = new LiteNetManager(listener) { IPv6Enabled = false };
            _client.Start();
            _client.Connect(_clientAddress == "localhost" ? "127.0.0.1" : _clientAddress, _port, ConnectionKey);
            return true;
        }

        private bool StopClient()
        {
            if (_clientState == LocalConnectionState.Stopped)
            {
                return false;
            }

            SetClientState(LocalConnectionState.Stopping);
            if (_clientHostId >= 0)
            {
                RemoveRemote(_clientHostId);
                _clientHostId = -1;
            }

            LiteNetManager client = _client;
            _client = null;
            _serverPeer = null;
            client?.Stop(true);
            SetClientState(LocalConnectionState.Stopped);
            return true;
        }

        private void RemoveRemote(int connectionId)
        {
            _remoteIds.Remove(connectionId);
            HandleRemoteConnectionState(RemoteConnectionState.Stopped, connectionId);
        }

        private void SetServerState(LocalConnectionState state)
        {
            _serverState = state;
            HandleServerConnectionState(state);
        }

        private void SetClientState(LocalConnectionState state)
        {
            _clientState = state;
            HandleClientConnectionState(state);
        }

        /// <summary>A destroyed transport closes its sockets; the managers beside it are going too.</summary>
        private void OnDestroy()
        {
            _client?.Stop(true);
            _server?.Stop(true);
        }

        /// <summary>Quitting stops both sides, so the other processes hear it at once.</summary>
        private void OnApplicationQuit()
        {
            StopClient();
            StopServer();
        }
    }
}
