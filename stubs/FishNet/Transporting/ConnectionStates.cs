// Stand-in for FishNet's connection states and their event arguments.
namespace FishNet.Transporting
{
    /// <summary>State of this process's server or client.</summary>
    public enum LocalConnectionState
    {
        Stopped,
        Starting,
        Started,
        Stopping
    }

    /// <summary>State of a client's connection as the server sees it.</summary>
    public enum RemoteConnectionState
    {
        Stopped,
        Started
    }

    /// <summary>The server's new state.</summary>
    public struct ServerConnectionStateArgs
    {
        public LocalConnectionState ConnectionState;

        internal ServerConnectionStateArgs(LocalConnectionState connectionState)
        {
            ConnectionState = connectionState;
        }
    }

    /// <summary>The client's new state.</summary>
    public struct ClientConnectionStateArgs
    {
        public LocalConnectionState ConnectionState;

        internal ClientConnectionStateArgs(LocalConnectionState connectionState)
        {
            ConnectionState = connectionState;
        }
    }

    /// <summary>A client's connection started or stopped on the server.</summary>
    public struct RemoteConnectionStateArgs
    {
        public RemoteConnectionState ConnectionState;
        public int ConnectionId;

        internal RemoteConnectionStateArgs(RemoteConnectionState connectionState, int connectionId)
        {
            ConnectionState = connectionState;
            ConnectionId = connectionId;
        }
    }
}
