// Stand-in for FishNet's PlayerSpawner (spawns a player object for each client; the game turns it off).
using UnityEngine;

namespace FishNet.Component.Spawning
{
    /// <summary>FishNet's own player spawner; the game finds it and disables it, spawning players itself.</summary>
    public class PlayerSpawner : MonoBehaviour
    {
    }
}
