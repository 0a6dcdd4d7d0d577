// Stand-in for FishNet's TransportManager (picks the transport and connects it to the managers).
using FishNet.Transporting;
using FishNet.Transporting.Tugboat;
using UnityEngine;

namespace FishNet.Managing.Transporting
{
    /// <summary>Holds the transport on the NetworkManager's object; adds a Tugboat when there is none.</summary>
    public sealed class TransportManager : MonoBehaviour
    {
        private Transport _transport;

        public Transport Transport
        {
            get
            {
                if (_transport == null)
                {
                    _transport = GetComponent<Transport>();
                    if (_transport == null)
                    {
                        _transport = gameObject.AddComponent<Tugboat>();
                    }

                    NetworkManager networkManager = GetComponent<NetworkManager>();
                    _transport.OnServerConnectionState += networkManager.ServerManager.HandleServerConnectionState;
                    _transport.OnClientConnectionState += networkManager.ClientManager.HandleClientConnectionState;
                    _transport.OnRemoteConnectionState += networkManager.ServerManager.HandleRemoteConnectionState;
                    _transport.OnServerReceived += networkManager.ServerManager.HandleData;
                    _transport.OnClientReceived += networkManager.ClientManager.HandleData;
                }

                return _transport;
            }
        }
    }
}
