/*
 * Lets the owning player ask the server to judge a melee hit on a selected target. On F6 the owner
 * reads the TargetingSystem's current target and sends its object id, a range and its local tick
 * through a ServerRpc. The server clamps the range and tick, looks up the spawned target and runs
 * LagCompensation.CheckMeleeRange, which rewinds tracked buffers to that tick for the distance
 * test. The result returns to the owner by TargetRpc, and hits are also sent to observers.
 */
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Server-validated melee demo: press <b>F6</b> while your target is selected.
/// Server rewinds every tracked LagCompensationBuffer to your client tick before judging range.
/// </summary>
[DisallowMultipleComponent]
public class NetworkMeleeAuthority : NetworkBehaviour
{
    [SerializeField] float defaultMeleeRange = 5f;
    /// <summary>
    /// An age limit in ticks, compared against the difference between the server tick and the
    /// client tick.
    /// </summary>
    [SerializeField] float maxClientTickAge = 45f;

    /// <summary>Owner client: request hit on current target target object id.</summary>
    public void RequestMeleeHit(NetworkPlayerController target, float range = -1f)
    {
        if (!IsOwner || target == null)
            return;
        var no = target.NetworkObject;
        if (no == null)
            return;
        // A range of zero or less means the default, for example -1 becomes 5.
        float r = range > 0f ? range : defaultMeleeRange;
        // 0 is sent when there is no TimeManager, and the server reads 0 as the current tick.
        uint clientTick = TimeManager != null ? TimeManager.LocalTick : 0;
        ServerValidateMeleeHit(no.ObjectId, r, clientTick);
    }

    [ServerRpc]
    void ServerValidateMeleeHit(int targetObjectId, float range, uint clientTick)
    {
        if (!IsServerStarted)
            return;

        // The client-sent range is bounded to 0.5 to 8 units before use.
        range = Mathf.Clamp(range, 0.5f, 8f);
        uint serverTick = TimeManager.Tick;
        // Example with serverTick 1000 and an age limit of 45: a client tick of 0 or 1200 becomes
        // 1000, 900 becomes 955, and 980 stays as sent.
        if (clientTick == 0 || clientTick > serverTick)
            clientTick = serverTick;
        else if (serverTick - clientTick > maxClientTickAge)
            clientTick = serverTick - (uint)maxClientTickAge;

        NetworkObject targetNo = null;
        // The id must belong to an object spawned on this server.
        if (!InstanceFinder.ServerManager.Objects.Spawned.TryGetValue(targetObjectId, out targetNo) || targetNo == null)
        {
            TargetMeleeResult(Owner, false, "no target");
            return;
        }

        var targetCtrl = targetNo.GetComponent<NetworkPlayerController>();
        // Rejects targets without a player controller and the attacker itself.
        if (targetCtrl == null || targetCtrl == GetComponent<NetworkPlayerController>())
        {
            TargetMeleeResult(Owner, false, "invalid target");
            return;
        }

        // CheckMeleeRange rolls back and returns on its own, and tests horizontal distance only,
        // with a 0.1 skin added to the range.
        bool ok = LagCompensation.CheckMeleeRange(transform, targetNo.transform, range, clientTick);
        if (ok)
        {
            Debug.Log($"[MeleeAuth] HIT {DisplayNameOf(targetCtrl)} range={range:0.0} tick={clientTick}");
            TargetMeleeResult(Owner, true, "hit");
            ObserversMeleeFx(targetObjectId);
        }
        else
        {
            Debug.Log($"[MeleeAuth] MISS {DisplayNameOf(targetCtrl)} range={range:0.0} tick={clientTick}");
            TargetMeleeResult(Owner, false, "out of range");
        }
    }

    static string DisplayNameOf(NetworkPlayerController p) =>
        p != null ? p.DisplayName : "?";

    [TargetRpc]
    void TargetMeleeResult(NetworkConnection conn, bool hit, string reason)
    {
        if (hit)
            PlayerChat.AddLocalSystem("Melee: hit.");
        else
            PlayerChat.AddLocalSystem($"Melee: {reason}.");
    }

    [ObserversRpc]
    void ObserversMeleeFx(int targetObjectId)
    {
    }

    void Update()
    {
        if (!IsOwner)
            return;
        // Keyboard.current is null when no keyboard is present.
        var kb = Keyboard.current;
        if (kb == null || !kb.f6Key.wasPressedThisFrame)
            return;
        var ts = GetComponent<TargetingSystem>();
        var target = ts != null ? ts.CurrentTarget : null;
        var ctrl = target != null ? target.GetComponent<NetworkPlayerController>() : null;
        if (ctrl == null)
        {
            PlayerChat.AddLocalSystem("Melee probe: select a player first (LMB).");
            return;
        }
        RequestMeleeHit(ctrl, defaultMeleeRange);
    }
}
