// Stand-in for FishNet's InstanceFinder (static access to the running NetworkManager and its parts).
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Managing.Scened;
using FishNet.Managing.Server;
using FishNet.Managing.Timing;

namespace FishNet
{
    /// <summary>Finds the first NetworkManager and gives its managers and network state.</summary>
    public static class InstanceFinder
    {
        public static NetworkManager NetworkManager
        {
            get
            {
                if (NetworkManager.First == null)
                {
                    NetworkManager.First = UnityEngine.Object.FindAnyObjectByType<NetworkManager>();
                }

                return NetworkManager.First;
            }
        }

        public static ServerManager ServerManager => NetworkManager != null ? NetworkManager.ServerManager : null;

        public static ClientManager ClientManager => NetworkManager != null ? NetworkManager.ClientManager : null;

        public static SceneManager SceneManager => NetworkManager != null ? NetworkManager.SceneManager : null;

        public static TimeManager TimeManager => NetworkManager != null ? NetworkManager.TimeManager : null;

        public static bool IsServerStarted => NetworkManager != null && NetworkManager.IsServerStarted;

        public static bool IsClientStarted => NetworkManager != null && NetworkManager.IsClientStarted;

        public static bool IsHostStarted => NetworkManager != null && NetworkManager.IsHostStarted;
    }
}
