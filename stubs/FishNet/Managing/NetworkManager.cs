// Stand-in for FishNet's NetworkManager (the component that owns the server, client, scene, time and transport managers).
using System;
using System.Collections.Generic;
using FishNet.Managing.Client;
using FishNet.Managing.Scened;
using FishNet.Managing.Server;
using FishNet.Managing.Timing;
using FishNet.Managing.Transporting;
using UnityEngine;

namespace FishNet.Managing
{
    /// <summary>
    /// Holds the managers as components on its own object (added when missing) and drives them
    /// once a frame: work queued between the host's server and client, what the transport
    /// received, then the tick.
    /// </summary>
    public sealed class NetworkManager : MonoBehaviour
    {
        /// <summary>The manager InstanceFinder hands out.</summary>
        internal static NetworkManager First;

        private readonly Queue<Action> _localQueue = new Queue<Action>();
        private ServerManager _serverManager;
        private ClientManager _clientManager;
        private SceneManager _sceneManager;
        private TimeManager _timeManager;
        private TransportManager _transportManager;

        public ServerManager ServerManager => Ensure(ref _serverManager);

        public ClientManager ClientManager => Ensure(ref _clientManager);

        public SceneManager SceneManager => Ensure(ref _sceneManager);

        public TimeManager TimeManager => Ensure(ref _timeManager);

        public TransportManager TransportManager => Ensure(ref _transportManager);

        public bool IsServerStarted => ServerManager.Started;

        public bool IsClientStarted => ClientManager.Started;

        public bool IsHostStarted => IsServerStarted && IsClientStarted;

        /// <summary>
        /// Runs the action at the start of this manager's next Update: the path between the host's
        /// own server and client, which never goes through the transport.
        /// </summary>
        internal void EnqueueLocal(Action action)
        {
            _localQueue.Enqueue(action);
        }

        private T Ensure<T>(ref T manager) where T : MonoBehaviour
        {
            if (manager == null)
            {
                manager = GetComponent<T>();
                if (manager == null)
                {
                    manager = gameObject.AddComponent<T>();
                }
            }

            return manager;
        }

        private void Awake()
        {
            if (First == null)
            {
                First = this;
            }

            DontDestroyOnLoad(gameObject);
            Ensure(ref _serverManager);
            Ensure(ref _clientManager);
            Ensure(ref _sceneManager);
            Ensure(ref _timeManager);
            Ensure(ref _transportManager);
        }

        private void Update()
        {
            // Only what was queued before this frame runs now; work queued while running waits a frame.
            for (int count = _localQueue.Count; count > 0; count--)
            {
                _localQueue.Dequeue()();
            }

            TransportManager.Transport.IterateIncoming();

            if (IsServerStarted || IsClientStarted)
            {
                TimeManager.AdvanceTime();
            }
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(First, this))
            {
                First = null;
            }
        }
    }
}
