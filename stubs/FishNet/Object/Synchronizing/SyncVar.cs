// Stand-in for FishNet's SyncVar<T> (a field the server keeps in step on every client).
using System.Collections.Generic;
using FishNet.Managing;

namespace FishNet.Object.Synchronizing
{
    /// <summary>A sync type held by a NetworkBehaviour field; bound to it when the object spawns.</summary>
    internal interface ISyncType
    {
        void Bind(NetworkBehaviour behaviour, int index);

        /// <summary>The value as JSON.</summary>
        string Write();

        /// <summary>Sets the value from JSON; raise: OnChange as a client when it changed.</summary>
        void Read(string json, bool raise);
    }

    /// <summary>
    /// A value with a change event. Setting a new value raises OnChange on the side that set it:
    /// asServer true on the server, false on a client or before the object is spawned; a host
    /// gets both. A value set on the server goes to every remote client, which raises OnChange
    /// with asServer false.
    /// </summary>
    public class SyncVar<T> : ISyncType
    {
        /// <summary>Handler of OnChange: the old value, the new one, and whether the server side raised it.</summary>
        public delegate void OnChanged(T prev, T next, bool asServer);

        private T _value;
        private NetworkBehaviour _behaviour;
        private int _index;

        public SyncVar(T initialValue)
        {
            _value = initialValue;
        }

        public event OnChanged OnChange;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }

                T prev = _value;
                _value = value;
                bool asServer = _behaviour != null && _behaviour.IsServerInitialized;
                bool asClient = _behaviour != null && _behaviour.IsClientInitialized;
                if (asServer)
                {
                    _behaviour.ServerManager.SendToRemotes(new NetMessage
                    {
                        Kind = NetMessage.Sync,
                        Id = _behaviour.NetworkObject.ObjectId,
                        Behaviour = _behaviour.BehaviourIndex,
                        Index = _index,
                        Data = NetJson.Write(value, typeof(T))
                    }, null);
                    OnChange?.Invoke(prev, value, true);
                }

                if (asClient || !asServer)
                {
                    OnChange?.Invoke(prev, value, false);
                }
            }
        }

        void ISyncType.Bind(NetworkBehaviour behaviour, int index)
        {
            _behaviour = behaviour;
            _index = index;
        }

        string ISyncType.Write()
        {
            return NetJson.Write(_value, typeof(T));
        }

        void ISyncType.Read(string json, bool raise)
        {
            T prev = _value;
            _value = (T)NetJson.Read(json, typeof(T));
            if (raise && !EqualityComparer<T>.Default.Equals(prev, _value))
            {
                OnChange?.Invoke(prev, _value, false);
            }
        }
    }
}
