// Stand-in for FishNet's Transport (the base of the component that carries connections).
using System;
using UnityEngine;

namespace FishNet.Transporting
{
    /// <summary>
    /// Base of a transport: address settings for the game, start/stop and connection-state
    /// events for the managers, and the data the managers send and receive.
    /// </summary>
    public abstract class Transport : MonoBehaviour
    {
        internal event Action<ServerConnectionStateArgs> OnServerConnectionState;

        internal event Action<ClientConnectionStateArgs> OnClientConnectionState;

        internal event Action<RemoteConnectionStateArgs> OnRemoteConnectionState;

        /// <summary>Data a client sent to this server: the client's connection id and the bytes.</summary>
        internal event Action<int, byte[]> OnServerReceived;

        /// <summary>Data the server sent to this client.</summary>
        internal event Action<byte[]> OnClientReceived;

        /// <summary>The host's own client connection id on the server, -1 when the client is not the host's.</summary>
        internal abstract int ClientHostId { get; }

        public abstract void SetPort(ushort port);

        public abstract void SetClientAddress(string address);

        /// <summary>Starts the server (true) or the client (false); false when it is not stopped.</summary>
        internal abstract bool StartConnection(bool server);

        /// <summary>Stops the server (true) or the client (false); false when it is already stopped.</summary>
        internal abstract bool StopConnection(bool server);

        /// <summary>Sends data from this client to the server.</summary>
        internal abstract void SendToServer(byte[] data);

        /// <summary>Sends data from this server to a remote client.</summary>
        internal abstract void SendToClient(int connectionId, byte[] data);

        /// <summary>Takes in what arrived since the last call: connection changes and data, as events.</summary>
        internal abstract void IterateIncoming();

        /// <summary>A message that fails is logged, as Unity logs a script's exception, and the rest go on.</summary>
        internal void HandleServerReceived(int connectionId, byte[] data)
        {
            try
            {
                OnServerReceived?.Invoke(connectionId, data);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal void HandleClientReceived(byte[] data)
        {
            try
            {
                OnClientReceived?.Invoke(data);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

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
