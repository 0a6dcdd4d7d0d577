// Stand-in for FishNet's NetworkConnection (one client's connection).
using FishNet.Managing;

namespace FishNet.Connection
{
    /// <summary>A client's connection: its id and whether it is still connected.</summary>
    public class NetworkConnection
    {
        /// <summary>The connection of nobody: the owner of unowned objects, a client's connection before it connects.</summary>
        internal static readonly NetworkConnection Empty = new NetworkConnection(null, -1);

        internal NetworkConnection(NetworkManager networkManager, int clientId)
        {
            NetworkManager = networkManager;
            ClientId = clientId;
            IsActive = clientId >= 0;
        }

        public int ClientId { get; }

        public bool IsValid => ClientId >= 0;

        /// <summary>True while the client is connected.</summary>
        public bool IsActive { get; internal set; }

        /// <summary>True for this process's own client connection (the host's, on a host).</summary>
        public bool IsLocalClient => IsValid && NetworkManager != null && NetworkManager.ClientManager.Connection == this;

        internal NetworkManager NetworkManager { get; }
    }
}
