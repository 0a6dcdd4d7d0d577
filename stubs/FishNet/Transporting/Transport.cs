// Stand-in for FishNet's Transport (the base of the component that carries connections).
using System;
using UnityEngine;

namespace FishNet.Transporting
{
    /// <summary>
    /// Base of a transport: address settings for the game, start/stop and connection-state
    /// events for the managers.
    /// </summary>
    public abstract class Transport : MonoBehaviour
    {
        internal event Action<ServerConnectionStateArgs> OnServerConnectionState;

        internal event Action<ClientConnectionStateArgs> OnClientConnectionState;

        internal event Action<RemoteConnectionStateArgs> OnRemoteConnectionState;

        /// <summary>The host's own client connection id on the server, -1 when the client is not the host's.</summary>
        internal abstract int ClientHostId { get; }

        public abstract void SetPort(ushort port);

        public abstract void SetClientAddress(string address);

        /// <summary>Starts the server (true) or the client (false); false when it is not stopped.</summary>
        internal abstract bool StartConnection(bool server);

        /// <summary>Stops the server (true) or the client (false); false when it is already stopped.</summary>
        internal abstract bool StopConnection(bool server);

        internal void HandleServerConnectionState(LocalConnectionState state)
        {
            OnServerConnectionState?.Invoke(new ServerConnectionStateArgs(state));
        }

        internal void HandleClientConnectionState(LocalConnectionState state)
        {
            OnClientConnectionState?.Invoke(new ClientConnectionStateArgs(state));
        }

        internal void HandleRemoteConnectionState(RemoteConnectionState state, int connectionId)
        {
            OnRemoteConnectionState?.Invoke(new RemoteConnectionStateArgs(state, connectionId));
        }
    }
}
