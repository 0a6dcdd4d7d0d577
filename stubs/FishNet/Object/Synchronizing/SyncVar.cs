// Stand-in for FishNet's SyncVar<T> (a field the server keeps in step on every client).
using System.Collections.Generic;

namespace FishNet.Object.Synchronizing
{
    /// <summary>A sync type held by a NetworkBehaviour field; bound to it when the object spawns.</summary>
    internal interface ISyncType
    {
        void Bind(NetworkBehaviour behaviour);
    }

    /// <summary>
    /// A value with a change event. Setting a new value raises OnChange on the side that set it:
    /// asServer true on the server, false on a client or before the object is spawned; a host
    /// gets both.
    /// </summary>
    public class SyncVar<T> : ISyncType
    {
        /// <summary>Handler of OnChange: the old value, the new one, and whether the server side raised it.</summary>
        public delegate void OnChanged(T prev, T next, bool asServer);

        private T _value;
        private NetworkBehaviour _behaviour;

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
                    OnChange?.Invoke(prev, value, true);
                }

                if (asClient || !asServer)
                {
                    OnChange?.Invoke(prev, value, false);
                }
            }
        }

        void ISyncType.Bind(NetworkBehaviour behaviour)
        {
            _behaviour = behaviour;
        }
    }
}
