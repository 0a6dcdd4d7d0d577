// Stand-in for FishNet's Tugboat (the LiteNetLib transport).
using System.Collections.Generic;
using UnityEngine;

namespace FishNet.Transporting.Tugboat
{
    /// <summary>
    /// Port, address and client cap, and the server/client states. A client started in the
    /// process that runs the server is the host's own client: it joins that server directly.
    /// </summary>
    public class Tugboat : Transport
    {
        [SerializeField] private ushort _port = 7770;
        [SerializeField] private string _clientAddress = "127.0.0.1";
        [SerializeField] private int _maximumClients = 4095;

        private readonly List<int> _remoteIds = new List<int>();
        private LocalConnectionState _serverState = LocalConnectionState.Stopped;
        private LocalConnectionState _clientState = LocalConnectionState.Stopped;
        private int _nextConnectionId;
        private int _clientHostId = -1;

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

        private bool StartServer()
        {
            if (_serverState != LocalConnectionState.Stopped)
            {
                return false;
            }

            SetServerState(LocalConnectionState.Starting);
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
            }

            SetClientState(LocalConnectionState.Started);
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
    }
}
