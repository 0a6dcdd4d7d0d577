using FishNet.Object;
using UnityEngine;

/// <summary>
/// Debug pawn: a plain NetworkPlayerController subtype that requires a NetworkObject.
/// </summary>
[RequireComponent(typeof(NetworkObject))]
public class NetworkDebugPawn : NetworkPlayerController
{
}
