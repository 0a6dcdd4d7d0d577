// Stand-in for FishNet's NetworkBehaviour (the base of the game's networked scripts).
using System;
using System.Collections.Generic;
using System.Reflection;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using FishNet.Managing.Timing;
using FishNet.Object.Synchronizing;
using UnityEngine;

namespace FishNet.Object
{
    /// <summary>
    /// A script on a NetworkObject: network state, ownership and the start/stop callbacks the
    /// NetworkObject calls when it is spawned and despawned.
    /// </summary>
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        private NetworkObject _networkObject;
        private List<ISyncType> _syncTypes;
        private string _runningRpc;

        /// <summary>The NetworkObject on this object or its nearest parent.</summary>
        public NetworkObject NetworkObject
        {
            get
            {
                if (_networkObject == null)
                {
                    _networkObject = GetComponentInParent<NetworkObject>();
                }

                return _networkObject;
            }
        }

        public NetworkManager NetworkManager => NetworkObject != null ? NetworkObject.NetworkManager : InstanceFinder.NetworkManager;

        public ServerManager ServerManager => NetworkManager != null ? NetworkManager.ServerManager : null;

        public ClientManager ClientManager => NetworkManager != null ? NetworkManager.ClientManager : null;

        public TimeManager TimeManager => NetworkManager != null ? NetworkManager.TimeManager : null;

        public bool IsServerStarted => NetworkManager != null && NetworkManager.IsServerStarted;

        public bool IsClientStarted => NetworkManager != null && NetworkManager.IsClientStarted;

        public bool IsHostStarted => NetworkManager != null && NetworkManager.IsHostStarted;

        /// <summary>True once the server has spawned this object.</summary>
        public bool IsServerInitialized => NetworkObject != null && NetworkObject.IsServerInitialized;

        /// <summary>True once this process's client has the object spawned.</summary>
        public bool IsClientInitialized => NetworkObject != null && NetworkObject.IsClientInitialized;

        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;

        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;

        /// <summary>The owning connection; an invalid one (ClientId -1) when nobody owns it.</summary>
        public NetworkConnection Owner => NetworkObject != null ? NetworkObject.Owner : NetworkConnection.Empty;

        public int OwnerId => Owner.ClientId;

        /// <summary>This process's client connection.</summary>
        public NetworkConnection LocalConnection => NetworkManager != null ? NetworkManager.ClientManager.Connection : NetworkConnection.Empty;

        /// <summary>Despawns this object (server only).</summary>
        public void Despawn()
        {
            if (NetworkObject != null && ServerManager != null)
            {
                ServerManager.Despawn(NetworkObject);
            }
        }

        /// <summary>Called once when the object is spawned, on the server or the client, whichever comes first.</summary>
        public virtual void OnStartNetwork()
        {
        }

        /// <summary>Called once when the object is despawned on both sides.</summary>
        public virtual void OnStopNetwork()
        {
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStopServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        /// <summary>Index of this behaviour on its NetworkObject: how messages name it.</summary>
        internal int BehaviourIndex { get; private set; }

        /// <summary>Hands every SyncVar field of this behaviour its owner and index, so it knows its side and name.</summary>
        internal void BindSyncTypes(int behaviourIndex)
        {
            BehaviourIndex = behaviourIndex;
            List<ISyncType> syncTypes = SyncTypes;
            for (int i = 0; i < syncTypes.Count; i++)
            {
                syncTypes[i].Bind(this, i);
            }
        }

        /// <summary>The SyncVar fields of this behaviour, in the same order in every process.</summary>
        private List<ISyncType> SyncTypes
        {
            get
            {
                if (_syncTypes == null)
                {
                    _syncTypes = new List<ISyncType>();
                    const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    for (Type type = GetType(); type != typeof(NetworkBehaviour); type = type.BaseType)
                    {
                        foreach (FieldInfo member in type.GetFields(flags))
                        {
                            if (member.GetValue(this) is ISyncType syncType)
                            {
                                _syncTypes.Add(syncType);
                            }
                        }
                    }
                }

                return _syncTypes;
            }
        }

        internal string[] WriteSyncValues()
        {
            return SyncTypes.ConvertAll(syncType => syncType.Write()).ToArray();
        }

        /// <summary>Initial values from the spawn message: set without change events, before the object starts.</summary>
        internal void ReadSyncValues(string[] values)
        {
            for (int i = 0; i < SyncTypes.Count && values != null && i < values.Length; i++)
            {
                SyncTypes[i].Read(values[i], false);
            }
        }

        /// <summary>A change the server sent: set, with OnChange as a client.</summary>
        internal void ApplySyncValue(int index, string value)
        {
            if (index >= 0 && index < SyncTypes.Count)
            {
                SyncTypes[index].Read(value, true);
            }
        }

        /// <summary>
        /// Called first thing in every [ServerRpc]/[ObserversRpc]/[TargetRpc] method (the weaver puts
        /// the call there). Sends the call where it runs and returns false; returns true only when
        /// the call is the delivery itself, so the method's own body runs. kind: 0 ServerRpc,
        /// 1 ObserversRpc, 2 TargetRpc (the target connection is the first argument).
        /// </summary>
        protected bool RouteRpc(int kind, string method, object[] args)
        {
            if (_runningRpc == method)
            {
                _runningRpc = null;
                return true;
            }

            NetworkManager networkManager = NetworkManager;
            if (kind == 0)
            {
                if (!IsClientInitialized)
                {
                    Debug.LogWarning($"[FishNet] ServerRpc {method}: the client is not active for this object.");
                }
                else if (IsServerInitialized)
                {
                    // The host's own client reaches its server locally, as the sender.
                    NetworkConnection sender = networkManager.ClientManager.Connection;
                    networkManager.EnqueueLocal(() => RunRpc(method, args, sender));
                }
                else
                {
                    networkManager.ClientManager.Send(RpcMessage(method, args));
                }

                return false;
            }

            if (!IsServerInitialized)
            {
                Debug.LogWarning($"[FishNet] {(kind == 1 ? "ObserversRpc" : "TargetRpc")} {method}: the server is not active for this object.");
                return false;
            }

            NetworkConnection target = kind == 2 ? args[0] as NetworkConnection : null;
            if (kind == 2 && (target == null || !target.IsActive))
            {
                return false;
            }

            if (networkManager.IsClientStarted && IsClientInitialized && (kind == 1 || target.IsLocalClient))
            {
                NetworkConnection own = networkManager.ClientManager.Connection;
                networkManager.EnqueueLocal(() => RunRpc(method, args, own));
            }

            if (kind == 1)
            {
                networkManager.ServerManager.SendToRemotes(RpcMessage(method, args), null);
            }
            else
            {
                networkManager.ServerManager.Send(target, RpcMessage(method, args));
            }

            return false;
        }

        private NetMessage RpcMessage(string method, object[] args)
        {
            ParameterInfo[] parameters = FindRpc(method).GetParameters();
            string[] items = new string[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                items[i] = NetJson.Write(args[i], parameters[i].ParameterType);
            }

            return new NetMessage { Kind = NetMessage.Rpc, Id = NetworkObject.ObjectId, Behaviour = BehaviourIndex, Name = method, Items = items };
        }

        /// <summary>Runs a call that arrived over the network; a NetworkConnection argument is the given connection.</summary>
        internal void RunRpc(string method, string[] items, NetworkConnection connection)
        {
            ParameterInfo[] parameters = FindRpc(method).GetParameters();
            object[] args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length && i < items.Length; i++)
            {
                args[i] = typeof(NetworkConnection).IsAssignableFrom(parameters[i].ParameterType)
                    ? connection
                    : NetJson.Read(items[i], parameters[i].ParameterType);
            }

            RunRpc(method, args, connection);
        }

        /// <summary>Runs the RPC's body here: a ServerRpc's NetworkConnection parameter is the sender.</summary>
        private void RunRpc(string method, object[] args, NetworkConnection connection)
        {
            MethodInfo rpc = FindRpc(method);
            ParameterInfo[] parameters = rpc.GetParameters();
            if (rpc.GetCustomAttribute<ServerRpcAttribute>() != null)
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (typeof(NetworkConnection).IsAssignableFrom(parameters[i].ParameterType))
                    {
                        args[i] = connection;
                    }
                }
            }

            if (this == null)
            {
                return;
            }

            _runningRpc = method;
            try
            {
                rpc.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            finally
            {
                _runningRpc = null;
            }
        }

        /// <summary>The RPC method of that name on this behaviour's class or a base class.</summary>
        private MethodInfo FindRpc(string method)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo found = type.GetMethod(method, flags);
                if (found != null)
                {
                    return found;
                }
            }

            throw new MissingMethodException(GetType().Name, method);
        }
    }
}
