// Stand-in for FishNet's RPC attributes (ServerRpc, ObserversRpc, TargetRpc).
using System;

namespace FishNet.Object
{
    /// <summary>A method the owning client calls to run on the server.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerRpcAttribute : Attribute
    {
    }

    /// <summary>A method the server calls to run on every client.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ObserversRpcAttribute : Attribute
    {
    }

    /// <summary>A method the server calls to run on the client given as the first argument.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TargetRpcAttribute : Attribute
    {
    }
}
