// Stand-in for FishNet's ServerObjects (the server's table of spawned objects).
using System.Collections.Generic;
using FishNet.Object;

namespace FishNet.Managing.Server
{
    /// <summary>The objects the server has spawned, by object id.</summary>
    public sealed class ServerObjects
    {
        public Dictionary<int, NetworkObject> Spawned { get; } = new Dictionary<int, NetworkObject>();
    }
}
