/*
 * Networked player object that spawns and configures its own movement, health, camera and
 * appearance components, and also runs the social layer: chat, emotes, parties and one-on-one
 * duels. Public owner-side methods check locally and then call [ServerRpc] methods. The server
 * checks again, then writes SyncVars or replies through [TargetRpc] and [ObserversRpc] calls.
 * Party and duel membership are stored in SyncVars on each controller, keyed by FishNet client
 * ids, and are found by scanning all active controllers. Duel timing runs on the server from
 * Update on the shared tick clock, and owners read the same synced deadlines for their HUD
 * countdowns.
 */
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

[RequireComponent(typeof(NetworkObject))]
public class NetworkPlayerController : NetworkBehaviour
{
    /// <summary>
    /// Cached in OnStartNetwork; ApplyAppearanceLocal fetches or adds it again if it is still null.
    /// </summary>
    private UnitVisual _visual;
    private TeamMember _team;
    /// <summary>
    /// Child named "Placeholder". It may be null, and it is hidden once appearance is applied.
    /// </summary>
    private Transform _placeholder;
    /// <summary>
    /// Source for IsGrounded, HasMoveInput and PlanarSpeed, which report false or zero while it is
    /// null.
    /// </summary>
    private NetworkPlayerMotor _motor;
    /// <summary>
    /// Server-only flag. It stays false until the first hub teleport or ServerMarkHubSpawnPlaced,
    /// and ServerSetAppearance reads it to decide whether to teleport.
    /// </summary>
    private bool _hubSpawnPlaced;

    /// <summary>
    /// -1 means no party. Otherwise it is the client id of the player the party was founded from.
    /// </summary>
    public int PartyId => _partyId.Value;

    public bool InParty => _partyId.Value >= 0;

    /// <summary>
    /// The leader is the member whose own client id equals the party id, e.g. client 3 in party 3.
    /// If that member leaves, ServerLeaveParty disbands the whole party.
    /// </summary>
    public bool IsPartyLeader =>
        InParty && Owner != null && Owner.ClientId == _partyId.Value;

    /// <summary>
    /// The SyncVar stores the enum as a byte, and this casts it back.
    /// </summary>
    public PlayerDuel.DuelState DuelState =>
        (PlayerDuel.DuelState)_duelState.Value;

    public int DuelOpponentClientId => _duelOpponentClientId.Value;

    /// <summary>
    /// The flag lies on the ground plane: y is always 0, and only x and z are synced.
    /// </summary>
    public Vector3 DuelFlagPosition =>
        new Vector3(_duelFlagX.Value, 0f, _duelFlagZ.Value);

    /// <summary>
    /// Both deadlines are in NetTime seconds, and 0 means no deadline is running.
    /// </summary>
    public float DuelForfeitDeadline => _duelForfeitDeadline.Value;

    public float DuelCountdownEnd => _duelCountdownEnd.Value;

    /// <summary>Seconds on the network tick, the clock the server and its clients share for the duel times.</summary>
    private float NetTime => (float)(TimeManager.Tick * TimeManager.TickDelta);

    /// <summary>
    /// Called from OnStartNetwork and undone in OnStopNetwork, so the handlers live for the
    /// object's network lifetime on both server and clients.
    /// </summary>
    private void BindSocialSyncHandlers()
    {
        _partyId.OnChange += OnPartyIdChanged;
        _duelState.OnChange += OnDuelStateChanged;
    }

    private void UnbindSocialSyncHandlers()
    {
        _partyId.OnChange -= OnPartyIdChanged;
        _duelState.OnChange -= OnDuelStateChanged;
    }

    /// <summary>
    /// Client-side reaction to a duel state change. Countdown or Active shows the flag marker. A
    /// return to None clears the markers and the owner's HUD timers.
    /// </summary>
    private void OnDuelStateChanged(byte prev, byte next, bool asServer)
    {
        // The server copy has nothing to display, so only client callbacks go on.
        if (asServer)
            return;
        var s = (PlayerDuel.DuelState)next;
        if (s == PlayerDuel.DuelState.Countdown || s == PlayerDuel.DuelState.Active)
        {
            // This runs for both duelists' objects on every client, so onlookers see the flag too.
            DuelFlagMarker.Spawn(DuelFlagPosition);
            return;
        }

        // Only the owner resets the static local timers, because they describe the local player's
        // own duel.
        if (s == PlayerDuel.DuelState.None && IsOwner)
        {
            DuelFlagMarker.ClearAll();
            PlayerDuel.LocalCountdownSecondsLeft = 0f;
            PlayerDuel.LocalForfeitSecondsLeft = 0f;
        }
    }

    /// <summary>
    /// Owner-only notice, printed when the id crosses the -1 boundary in either direction. A change
    /// from one party id straight to another prints nothing.
    /// </summary>
    private void OnPartyIdChanged(int prev, int next, bool asServer)
    {
        if (asServer || !IsOwner)
            return;
        if (next >= 0 && prev < 0)
            PlayerChat.AddLocalSystem("Je zit in een party. Party-chat: /p");
        if (next < 0 && prev >= 0)
            PlayerChat.AddLocalSystem("Je hebt de party verlaten.");
    }

    /// <summary>
    /// Owner entry point for chat. It drops blank text, trims the rest and cuts it to
    /// PlayerChat.MaxMessageLength, then records the channel as last used before sending.
    /// </summary>
    public void SendChat(ChatChannel channel, string message)
    {
        if (!IsOwner || string.IsNullOrWhiteSpace(message))
            return;

        message = message.Trim();
        if (message.Length > PlayerChat.MaxMessageLength)
            message = message.Substring(0, PlayerChat.MaxMessageLength);

        PlayerChat.SetLastChannel(channel);
        ServerSendChat(channel, message);
    }

    /// <summary>
    /// Server side of chat. Party messages go by TargetRpc to each member's owner, the sender
    /// included. Every other channel goes to all observers with the speaker's position, and each
    /// receiving client applies range itself.
    /// </summary>
    [ServerRpc]
    private void ServerSendChat(ChatChannel channel, string message)
    {
        // The blank check is repeated here because SendChat's check runs only on the sending
        // client.
        if (string.IsNullOrWhiteSpace(message))
            return;

        // Players cannot send on the System channel; such a message goes out as Say instead.
        if (channel == ChatChannel.System)
            channel = ChatChannel.Say;

        // Name and position are captured once, so every recipient gets the same sender data.
        string from = DisplayName;
        Vector3 origin = transform.position;

        if (channel == ChatChannel.Party)
        {
            if (!InParty)
            {
                TargetSystemMessage(Owner, "Je zit niet in een party.");
                return;
            }

            // Linear scan of every active controller. Members are those whose PartyId equals the
            // sender's.
            NetworkPlayerController[] players = FindObjectsByType<NetworkPlayerController>(
                FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            for (int i = 0; i < players.Length; i++)
            {
                NetworkPlayerController p = players[i];
                if (p == null || !p.IsSpawned || p.PartyId != PartyId)
                    continue;
                if (p.Owner == null)
                    continue;
                p.TargetReceiveChat(p.Owner, channel, from, message);
            }
            return;
        }

        // origin travels with the message so each receiver can apply the channel's distance limit.
        ObserversReceiveChat(channel, from, message, origin);
    }

    [ObserversRpc]
    private void ObserversReceiveChat(
        ChatChannel channel,
        string from,
        string message,
        Vector3 origin)
    {
        // Spatial channels are filtered on the receiver against its own player's position. With no
        // local player, the message is dropped.
        if (ChatChannelInfo.IsSpatial(channel))
        {
            NetworkPlayerController local = LocalOwner();
            if (local == null)
                return;
            float range = ChatChannelInfo.SpatialRange(channel);
            if (Vector3.Distance(local.transform.position, origin) > range)
                return;
        }

        // The line reaches the chat log. The bubble above this speaker appears only for channels
        // whose ShowsBubble is true.
        PlayerChat.Append(channel, from, message, PlayerChat.ChannelColor(channel));

        if (!ChatChannelInfo.ShowsBubble(channel))
            return;

        // The bubble component is added on first use and reused after that.
        PlayerChatBubble bubble = GetComponent<PlayerChatBubble>();
        if (bubble == null)
            bubble = gameObject.AddComponent<PlayerChatBubble>();
        bubble.Show(message, channel);
    }

    /// <summary>
    /// Party chat path. It runs only on the given connection, so only party members log the line.
    /// </summary>
    [TargetRpc]
    private void TargetReceiveChat(
        NetworkConnection conn,
        ChatChannel channel,
        string from,
        string message)
    {
        PlayerChat.Append(channel, from, message, PlayerChat.ChannelColor(channel));
    }

    [TargetRpc]
    private void TargetSystemMessage(NetworkConnection conn, string message)
    {
        PlayerChat.AddLocalSystem(message);
    }

    /// <summary>
    /// Owner-side check for the dance emote. It refuses during combat, or when the animator has no
    /// dance, with a local message and no server call.
    /// </summary>
    public void RequestDance()
    {
        if (!IsOwner)
            return;
        CombatPresence presence = GetComponent<CombatPresence>();
        if (presence != null && presence.InCombat)
        {
            PlayerChat.AddLocalSystem("You can't do that while in combat.");
            return;
        }

        UnitAnimDriver anim = GetComponent<UnitAnimDriver>();
        if (anim == null || !anim.HasDance)
        {
            PlayerChat.AddLocalSystem("You don't know that emote.");
            return;
        }

        ServerDance();
    }

    /// <summary>
    /// Only the combat check is repeated on the server; the HasDance check stays on the client.
    /// </summary>
    [ServerRpc]
    private void ServerDance()
    {
        CombatPresence presence = GetComponent<CombatPresence>();
        if (presence != null && presence.InCombat)
        {
            if (Owner != null)
                TargetSystemMessage(Owner, "You can't do that while in combat.");
            return;
        }

        ObserversDance(DisplayName, transform.position);
    }

    [ObserversRpc]
    private void ObserversDance(string from, Vector3 origin)
    {
        // Clients whose player is more than 25 units from this dancer skip both the animation and
        // the chat line. A client with no local player still sees the emote.
        NetworkPlayerController local = LocalOwner();
        if (local != null
            && Vector3.Distance(local.transform.position, origin) > 25f)
        {
            return;
        }

        UnitAnimDriver anim = GetComponent<UnitAnimDriver>();
        anim?.TryPlayDance();
        PlayerChat.AddEmote(from + " dances.");
    }

    /// <summary>
    /// Owner-side invite. It ignores null, self and ownerless targets, and sends only the target's
    /// client id.
    /// </summary>
    public void InviteTarget(NetworkPlayerController target)
    {
        if (!IsOwner || target == null || target == this || target.Owner == null)
            return;
        ServerInvite(target.Owner.ClientId);
    }

    /// <summary>
    /// Takes the inviter id from PlayerParty and clears the local pending invite before asking the
    /// server.
    /// </summary>
    public void AcceptInvite()
    {
        if (!IsOwner || PlayerParty.PendingInviteFromClientId < 0)
            return;
        int leader = PlayerParty.PendingInviteFromClientId;
        PlayerParty.ClearPending();
        ServerAcceptInvite(leader);
    }

    /// <summary>
    /// Declining is purely local. The server keeps its stored invite id until a new invite
    /// overwrites it or an accept consumes it.
    /// </summary>
    public void DeclineInvite()
    {
        if (!IsOwner)
            return;
        if (PlayerParty.PendingInviteFromClientId >= 0)
            PlayerChat.AddLocalSystem("Party-invite geweigerd.");
        PlayerParty.ClearPending();
    }

    public void LeaveParty()
    {
        if (!IsOwner)
            return;
        ServerLeaveParty();
    }

    /// <summary>
    /// The server checks that the target exists, is not in a party and shares the inviter's
    /// faction, then records the inviter on the target. Only the latest invite per target is kept,
    /// because each new one overwrites _partyInviteFromClientId.
    /// </summary>
    [ServerRpc]
    private void ServerInvite(int targetClientId)
    {
        if (Owner == null)
            return;

        NetworkPlayerController target = FindByClientId(targetClientId);
        if (target == null)
        {
            TargetSystemMessage(Owner, "Speler niet gevonden.");
            return;
        }

        if (target.InParty)
        {
            TargetSystemMessage(Owner, "Die speler zit al in een party.");
            return;
        }

        if (!FactionRules.SameFaction(Faction, target.Faction))
        {
            TargetSystemMessage(Owner, "Party alleen met dezelfde faction (Dawn of Dusk).");
            return;
        }

        // Stored on the server so ServerAcceptInvite can match the accept against a real invite.
        target._partyInviteFromClientId = Owner.ClientId;
        target.TargetReceiveInvite(target.Owner, Owner.ClientId, DisplayName);
        TargetSystemMessage(Owner, "Party-invite gestuurd naar " + target.DisplayName + ".");
    }

    [TargetRpc]
    private void TargetReceiveInvite(NetworkConnection conn, int fromClientId, string fromName)
    {
        // The target's client keeps the invite in PlayerParty for the Y/N prompt, and a newer
        // invite replaces it.
        PlayerParty.PendingInviteFromClientId = fromClientId;
        PlayerParty.PendingInviteFromName = fromName;
        PlayerChat.AddLocalSystem(fromName + " nodigt je uit voor een party. [Y] Accepteer  [N] Weiger");
    }

    /// <summary>
    /// Runs on the invited player's object. The leader id sent by the client must equal the
    /// recorded invite, which is consumed once it matches. The party id comes from the inviter:
    /// their existing party, or their own client id if they had none. Example: client 3, not in a
    /// party, invites 7; when 7 accepts, both get PartyId 3 and 3 is the leader.
    /// </summary>
    [ServerRpc]
    private void ServerAcceptInvite(int leaderClientId)
    {
        if (_partyInviteFromClientId < 0 || _partyInviteFromClientId != leaderClientId)
            return;
        _partyInviteFromClientId = -1;

        NetworkPlayerController leader = FindByClientId(leaderClientId);
        if (leader == null)
            return;

        // Faction is checked again because ServerSetAppearance can change it between invite and
        // accept.
        if (!FactionRules.SameFaction(Faction, leader.Faction))
        {
            if (Owner != null)
                TargetSystemMessage(Owner, "Je kunt geen party vormen met een andere faction.");
            return;
        }

        int newParty = leader.InParty ? leader.PartyId : leaderClientId;
        leader._partyId.Value = newParty;
        _partyId.Value = newParty;
        BroadcastPartySystem(newParty, DisplayName + " is bij de party gekomen.");
    }

    /// <summary>
    /// Clears this player's own id first, so the broadcast that follows reaches only the others. A
    /// leader leaving clears every member with that id and so disbands the party. Anyone else just
    /// leaves.
    /// </summary>
    [ServerRpc]
    private void ServerLeaveParty()
    {
        if (!InParty)
            return;

        int partyId = PartyId;
        bool wasLeader = Owner != null && Owner.ClientId == partyId;
        _partyId.Value = -1;

        if (wasLeader)
        {
            BroadcastPartySystem(partyId, "Party ontbonden.");
            NetworkPlayerController[] all = FindObjectsByType<NetworkPlayerController>(
                FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            for (int i = 0; i < all.Length; i++)
            {
                NetworkPlayerController m = all[i];
                if (m != null && m.PartyId == partyId)
                    m._partyId.Value = -1;
            }
        }
        else
        {
            BroadcastPartySystem(partyId, DisplayName + " heeft de party verlaten.");
        }
    }

    /// <summary>
    /// Sends a system line by TargetRpc to every owned controller whose PartyId equals partyId.
    /// </summary>
    private void BroadcastPartySystem(int partyId, string msg)
    {
        NetworkPlayerController[] all = FindObjectsByType<NetworkPlayerController>(
            FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        for (int i = 0; i < all.Length; i++)
        {
            NetworkPlayerController p = all[i];
            if (p == null || p.PartyId != partyId || p.Owner == null)
                continue;
            p.TargetSystemMessage(p.Owner, msg);
        }
    }

    /// <summary>
    /// Owner-side challenge. It refuses targets owned by this client and places where duels are not
    /// allowed, then sends the target's client id.
    /// </summary>
    public void RequestDuel(NetworkPlayerController target)
    {
        if (!IsOwner || target == null || target.IsOwner || target.Owner == null)
            return;
        if (!DuelZone.IsDuelAllowed(transform.position))
        {
            PlayerChat.AddLocalSystem("Je kunt hier niet duelleren.");
            return;
        }
        ServerRequestDuel(target.Owner.ClientId);
    }

    public void AcceptDuel()
    {
        if (!IsOwner || PlayerDuel.PendingDuelFromClientId < 0)
            return;
        // If the current spot disallows duels at accept time, the challenge is declined locally
        // instead.
        if (!DuelZone.IsDuelAllowed(transform.position))
        {
            PlayerChat.AddLocalSystem("Je kunt hier niet duelleren.");
            DeclineDuel();
            return;
        }
        int challenger = PlayerDuel.PendingDuelFromClientId;
        PlayerDuel.ClearPending();
        ServerAcceptDuel(challenger);
    }

    /// <summary>
    /// Local only, like party decline. AcceptDuel also calls it.
    /// </summary>
    public void DeclineDuel()
    {
        PlayerDuel.ClearPending();
        PlayerChat.AddLocalSystem("Duel geweigerd.");
    }

    public void ForfeitDuel()
    {
        if (!IsOwner)
            return;
        if (DuelState == PlayerDuel.DuelState.None)
            return;
        ServerForfeitDuel();
    }

    /// <summary>
    /// Server side of a challenge. The zone is checked at the challenger's position, neither player
    /// may already be in a duel, and the challenger is recorded on the target for ServerAcceptDuel.
    /// </summary>
    [ServerRpc]
    private void ServerRequestDuel(int targetClientId)
    {
        if (!DuelZone.IsDuelAllowed(transform.position))
        {
            TargetSystemMessage(Owner, "Je kunt hier niet duelleren.");
            return;
        }

        NetworkPlayerController target = FindByClientId(targetClientId);
        if (target == null)
            return;
        if (target.DuelState != PlayerDuel.DuelState.None
            || DuelState != PlayerDuel.DuelState.None)
        {
            TargetSystemMessage(Owner, "Al in een duel.");
            return;
        }

        target._duelInviteFromClientId = Owner.ClientId;
        target.TargetReceiveDuel(target.Owner, Owner.ClientId, DisplayName);
        TargetSystemMessage(Owner, "Duel-uitdaging gestuurd naar " + target.DisplayName + ".");
    }

    [TargetRpc]
    private void TargetReceiveDuel(NetworkConnection conn, int fromClientId, string fromName)
    {
        PlayerDuel.PendingDuelFromClientId = fromClientId;
        PlayerDuel.PendingDuelFromName = fromName;
        PlayerChat.AddLocalSystem(fromName + " daagt je uit tot een duel. [Y] Accepteer  [N] Weiger");
    }

    /// <summary>
    /// Runs on the challenged player's object. After the recorded challenge is matched and
    /// consumed, and neither side is found in a duel, it puts the flag midway between the two
    /// players and gives both sides one countdown end. Example: players at x 0 and x 10 get a flag
    /// at x 5.
    /// </summary>
    [ServerRpc]
    private void ServerAcceptDuel(int challengerClientId)
    {
        if (_duelInviteFromClientId < 0 || _duelInviteFromClientId != challengerClientId)
            return;
        _duelInviteFromClientId = -1;

        NetworkPlayerController challenger = FindByClientId(challengerClientId);
        if (challenger == null || Owner == null)
            return;
        if (challenger.DuelState != PlayerDuel.DuelState.None
            || DuelState != PlayerDuel.DuelState.None)
        {
            TargetSystemMessage(Owner, "Al in een duel.");
            return;
        }

        Vector3 flag = (challenger.transform.position + transform.position) * 0.5f;
        // Both sides share this value, so their countdowns end on the same tick.
        float countdownEnd = NetTime + PlayerDuel.CountdownSeconds;

        BeginDuelSide(challenger, Owner.ClientId, flag, countdownEnd);
        BeginDuelSide(this, challengerClientId, flag, countdownEnd);
        challenger.TargetSystemMessage(
            challenger.Owner,
            string.Format("Duel vs {0} — start in {1:0}s!", DisplayName, PlayerDuel.CountdownSeconds));
        TargetSystemMessage(
            Owner,
            string.Format("Duel vs {0} — start in {1:0}s!", challenger.DisplayName, PlayerDuel.CountdownSeconds));
    }

    /// <summary>
    /// Writes every duel SyncVar for one side. The state is written last, after the flag
    /// coordinates that OnDuelStateChanged reads when the state changes.
    /// </summary>
    private static void BeginDuelSide(
        NetworkPlayerController p,
        int opponentId,
        Vector3 flag,
        float countdownEnd)
    {
        p._duelOpponentClientId.Value = opponentId;
        p._duelFlagX.Value = flag.x;
        p._duelFlagZ.Value = flag.z;
        p._duelCountdownEnd.Value = countdownEnd;
        p._duelForfeitDeadline.Value = 0f;
        // The server-only out-of-bounds timer starts cleared.
        p._duelOobSince = -1f;
        p._duelState.Value = (byte)PlayerDuel.DuelState.Countdown;
    }

    /// <summary>
    /// A forfeit ends the duel for both sides through EndDuelServer.
    /// </summary>
    [ServerRpc]
    private void ServerForfeitDuel()
    {
        if (DuelState == PlayerDuel.DuelState.None)
            return;
        EndDuelServer("opgegeven");
    }

    /// <summary>
    /// Server tick for a duel, called from Update on every controller. One side of each pair
    /// advances both players: it switches Countdown to Active once NetTime reaches the countdown
    /// end, and runs the bounds check on both.
    /// </summary>
    public void TickDuelServer()
    {
        if (!IsServerInitialized)
            return;

        if (DuelState == PlayerDuel.DuelState.None)
            return;

        if (Owner == null || DuelOpponentClientId < 0)
            return;

        // The lower id ticks the pair; the higher id ticks only to end a duel its opponent left.
        if (Owner.ClientId > DuelOpponentClientId && FindByClientId(DuelOpponentClientId) != null)
            return;

        // Example: clients 2 and 5 are in a duel. Client 5's copy returns above while 2 exists, so
        // 2 ticks both. If 2 disconnects, this lookup fails on 2's copy, 5's copy gets past the
        // guard, and 5 ends the duel here.
        NetworkPlayerController other = FindByClientId(DuelOpponentClientId);
        if (other == null)
        {
            EndDuelServer("opponent left");
            return;
        }

        // Only this side's state and end time are read; the opponent received identical values in
        // ServerAcceptDuel.
        if (DuelState == PlayerDuel.DuelState.Countdown
            && NetTime >= _duelCountdownEnd.Value)
        {
            _duelState.Value = (byte)PlayerDuel.DuelState.Active;
            other._duelState.Value = (byte)PlayerDuel.DuelState.Active;
            TargetSystemMessage(Owner, "Duel — FIGHT!");
            other.TargetSystemMessage(other.Owner, "Duel — FIGHT!");
        }

        // Bounds are checked during the countdown as well as the fight.
        if (DuelState != PlayerDuel.DuelState.Active
            && DuelState != PlayerDuel.DuelState.Countdown)
        {
            return;
        }

        TickDuelBounds(this);
        TickDuelBounds(other);
    }

    /// <summary>
    /// Horizontal distance from the flag decides bounds. Inside range, both timers reset. Outside,
    /// a grace period runs on the server's Time.time. Once it passes, a forfeit deadline is set on
    /// NetTime, which syncs to the owner's HUD, and reaching that deadline ends the duel. Coming
    /// back inside at any point cancels both timers.
    /// </summary>
    private void TickDuelBounds(NetworkPlayerController p)
    {
        if (p == null)
            return;

        Vector3 pos = p.transform.position;
        // Height is dropped, so jumps and slopes do not count toward the range.
        pos.y = 0f;
        Vector3 flag = new Vector3(p._duelFlagX.Value, 0f, p._duelFlagZ.Value);
        float d = Vector3.Distance(pos, flag);

        if (d <= PlayerDuel.MaxRangeFromFlag)
        {
            p._duelOobSince = -1f;
            if (p._duelForfeitDeadline.Value > 0f)
                p._duelForfeitDeadline.Value = 0f;
            return;
        }

        // Records when the player first left range; -1 means the player is inside.
        if (p._duelOobSince < 0f)
            p._duelOobSince = Time.time;

        if (Time.time - p._duelOobSince < PlayerDuel.OutOfBoundsGraceSeconds)
            return;

        // Set once per time outside; later frames keep the same deadline.
        if (p._duelForfeitDeadline.Value <= 0f)
            p._duelForfeitDeadline.Value = NetTime + PlayerDuel.OutOfBoundsForfeitSeconds;

        if (NetTime >= p._duelForfeitDeadline.Value)
            p.EndDuelServer("out of bounds");
    }

    /// <summary>
    /// Owner-only HUD feed. It copies the remaining countdown and forfeit seconds into PlayerDuel
    /// statics, clamped at 0. Example: a countdown end of 105.0 with NetTime at 102.4 leaves 2.6
    /// seconds.
    /// </summary>
    public void TickDuelClientUi()
    {
        if (!IsOwner)
            return;

        if (DuelState == PlayerDuel.DuelState.Countdown)
        {
            PlayerDuel.LocalCountdownSecondsLeft =
                Mathf.Max(0f, _duelCountdownEnd.Value - NetTime);
        }
        else
            PlayerDuel.LocalCountdownSecondsLeft = 0f;

        // A deadline at or near 0 means none is running, since 0 is the cleared value.
        if (_duelForfeitDeadline.Value > 0.01f)
        {
            PlayerDuel.LocalForfeitSecondsLeft =
                Mathf.Max(0f, _duelForfeitDeadline.Value - NetTime);
        }
        else
            PlayerDuel.LocalForfeitSecondsLeft = 0f;
    }

    /// <summary>
    /// Called on the server from the Health.Died handler. A death during a duel ends it as a
    /// defeat, and EndDuelServer then restores both players.
    /// </summary>
    public void NotifyDiedInDuel()
    {
        if (!IsServerInitialized || DuelState == PlayerDuel.DuelState.None)
            return;
        EndDuelServer("defeat");
    }

    /// <summary>
    /// Ends a duel for both sides. It resets their duel SyncVars, sends each owner the reason,
    /// fully restores both players' health and clears flag markers on all clients.
    /// </summary>
    private void EndDuelServer(string reason)
    {
        // Read before ClearDuelSide, because ClearDuelSide sets the opponent id to -1.
        int otherId = DuelOpponentClientId;
        ClearDuelSide(this);

        NetworkPlayerController other = FindByClientId(otherId);
        if (other != null)
        {
            ClearDuelSide(other);
            if (other.Owner != null)
            {
                other.TargetSystemMessage(other.Owner, "Duel beëindigd (" + reason + ").");
            }
            Health oh = other.GetComponent<Health>();
            if (oh != null)
                oh.ResurrectFull();
        }

        if (Owner != null)
            TargetSystemMessage(Owner, "Duel beëindigd (" + reason + ").");
        Health ownHealth = GetComponent<Health>();
        if (ownHealth != null)
            ownHealth.ResurrectFull();

        // This ObserversRpc reaches every client, including those not in the duel.
        ObserversClearDuelFlag();
    }

    /// <summary>
    /// Returns one side to no duel. The flag coordinates are left as they were.
    /// </summary>
    private static void ClearDuelSide(NetworkPlayerController p)
    {
        p._duelState.Value = (byte)PlayerDuel.DuelState.None;
        p._duelOpponentClientId.Value = -1;
        p._duelForfeitDeadline.Value = 0f;
        p._duelCountdownEnd.Value = 0f;
        p._duelOobSince = -1f;
    }

    [ObserversRpc]
    private void ObserversClearDuelFlag()
    {
        DuelFlagMarker.ClearAll();
    }

    /// <summary>
    /// Networked social state. _partyId and _duelOpponentClientId use -1 for none, _duelState holds
    /// PlayerDuel.DuelState as a byte, and the time fields are NetTime seconds with 0 for none. In
    /// this class they are written only from server-side methods.
    /// </summary>
    public readonly SyncVar<int> _partyId = new SyncVar<int>(-1);
    public readonly SyncVar<int> _duelOpponentClientId = new SyncVar<int>(-1);
    public readonly SyncVar<byte> _duelState = new SyncVar<byte>((byte)PlayerDuel.DuelState.None);
    public readonly SyncVar<float> _duelFlagX = new SyncVar<float>(0f);
    public readonly SyncVar<float> _duelFlagZ = new SyncVar<float>(0f);
    public readonly SyncVar<float> _duelCountdownEnd = new SyncVar<float>(0f);
    public readonly SyncVar<float> _duelForfeitDeadline = new SyncVar<float>(0f);

    /// <summary>
    /// Server-only Time.time at which this player left duel range, or -1 while inside it.
    /// </summary>
    private float _duelOobSince = -1f;

    /// <summary>
    /// Server-only client id of the last party invite or duel challenge sender, -1 for none,
    /// consumed on accept.
    /// </summary>
    private int _partyInviteFromClientId = -1;
    private int _duelInviteFromClientId = -1;

    /// <summary>
    /// Linear scan of active controllers for the one owned by clientId. Ownerless entries are
    /// skipped, and null is returned when nothing matches. The duel tick calls it every frame, so
    /// its cost grows with player count.
    /// </summary>
    public static NetworkPlayerController FindByClientId(int clientId)
    {
        NetworkPlayerController[] all = FindObjectsByType<NetworkPlayerController>(
            FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        for (int i = 0; i < all.Length; i++)
        {
            NetworkPlayerController p = all[i];
            if (p == null || p.Owner == null)
                continue;
            if (p.Owner.ClientId == clientId)
                return p;
        }
        return null;
    }

    /// <summary>
    /// Returns the first controller this process owns: on a client that is its own player, or null
    /// before the player spawns.
    /// </summary>
    public static NetworkPlayerController LocalOwner()
    {
        NetworkPlayerController[] all = FindObjectsByType<NetworkPlayerController>(
            FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        for (int i = 0; i < all.Length; i++)
        {
            NetworkPlayerController p = all[i];
            if (p != null && p.IsOwner)
                return p;
        }
        return null;
    }

    /// <summary>
    /// Identity SyncVars set in ServerSetAppearance, with enum values stored as ints.
    /// </summary>
    public readonly SyncVar<string> _displayName = new SyncVar<string>("Hero");
    public readonly SyncVar<int> _race = new SyncVar<int>(0);
    public readonly SyncVar<int> _faction = new SyncVar<int>(0);
    public readonly SyncVar<int> _playerClass = new SyncVar<int>(0);

    public string DisplayName => _displayName.Value;

    public RaceId Race => (RaceId)_race.Value;

    public FactionId Faction => (FactionId)_faction.Value;

    public PlayerClass Class => (PlayerClass)_playerClass.Value;

    public bool IsGrounded =>
        _motor != null && _motor.IsGrounded;

    public bool HasMoveInput =>
        _motor != null && _motor.HasMoveInput;

    public float PlanarSpeed =>
        _motor != null ? _motor.PlanarSpeed : 0f;

    /// <summary>
    /// Runs on server and clients at spawn. It caches or adds the visual and team components,
    /// installs the gameplay components and binds every SyncVar change handler, all of which
    /// OnStopNetwork removes.
    /// </summary>
    public override void OnStartNetwork()
    {
        base.OnStartNetwork();

        _visual = GetComponent<UnitVisual>();
        if (_visual == null)
            _visual = gameObject.AddComponent<UnitVisual>();

        _team = GetComponent<TeamMember>();
        if (_team == null)
            _team = gameObject.AddComponent<TeamMember>();

        _placeholder = transform.Find("Placeholder");

        _motor = GetComponent<NetworkPlayerMotor>();

        EnsureGameplayComponents();

        BindSocialSyncHandlers();
        _displayName.OnChange += OnDisplayNameChanged;
        _race.OnChange += OnRaceChanged;
        _playerClass.OnChange += OnClassChanged;
    }

    /// <summary>
    /// Server only. Remote players get a name based on their client id, and death is hooked so a
    /// duel can end.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();

        if (!Owner.IsLocalClient)
            name = $"NetPlayer_{Owner.ClientId}";

        Health h = GetComponent<Health>();
        if (h != null)
            h.Died += OnHealthDiedServer;
    }

    public override void OnStopServer()
    {
        Health h = GetComponent<Health>();
        if (h != null)
            h.Died -= OnHealthDiedServer;
        base.OnStopServer();
    }

    private void OnHealthDiedServer(Health h)
    {
        NotifyDiedInDuel();
    }

    /// <summary>
    /// On a host both branches run: the server duel tick and, for the owned player, HUD and camera.
    /// </summary>
    private void Update()
    {
        if (IsServerInitialized)
            TickDuelServer();

        if (!IsOwner)
            return;
        TickDuelClientUi();
        FollowOwnerCamera();
    }

    /// <summary>
    /// Adds any missing gameplay components and configures them the same way on server and clients.
    /// Health does not destroy the object on death, so duels can resurrect players.
    /// </summary>
    private void EnsureGameplayComponents()
    {
        Health health = GetComponent<Health>();
        if (health == null)
            health = gameObject.AddComponent<Health>();
        health.SetDestroyOnDeath(false);
        health.SetMaxHp(100f, true);

        if (GetComponent<TargetingSystem>() == null)
            gameObject.AddComponent<TargetingSystem>();

        CharacterController cc = GetComponent<CharacterController>();
        if (cc == null)
            cc = gameObject.AddComponent<CharacterController>();
        ConfigureController(cc);

        if (GetComponent<NetworkPlayerMotor>() == null)
            gameObject.AddComponent<NetworkPlayerMotor>();
        _motor = GetComponent<NetworkPlayerMotor>();

        if (GetComponent<NetworkPlayerTransformSync>() == null)
            gameObject.AddComponent<NetworkPlayerTransformSync>();

        if (GetComponent<LagCompensationBuffer>() == null)
            gameObject.AddComponent<LagCompensationBuffer>();

        NetworkPlayerClickVolume.Ensure(gameObject);

        if (GetComponent<NetworkPlayerVisualAnchor>() == null)
            gameObject.AddComponent<NetworkPlayerVisualAnchor>();

        NetworkPlayerVisualAnchor anchor = GetComponent<NetworkPlayerVisualAnchor>();
        if (anchor != null)
            anchor.ConfigurePersist(true, "CharHeightNudge");

        UnitGhostCollision.Apply(gameObject);

        NetworkPlayerClickVolume.Ensure(gameObject);
    }

    /// <summary>
    /// The capsule is 1.8 tall with its center at 0.9, so it spans from the pivot at the feet up to
    /// the head. minMoveDistance 0 keeps very small moves, and zero layer masks add or remove no
    /// collision layers.
    /// </summary>
    private static void ConfigureController(CharacterController cc)
    {
        cc.height = 1.8f;
        cc.radius = 0.4f;
        cc.center = new Vector3(0f, 0.9f, 0f);
        cc.skinWidth = 0.08f;
        cc.minMoveDistance = 0f;
        cc.stepOffset = 0.4f;
        cc.slopeLimit = 50f;
        cc.enableOverlapRecovery = true;
        cc.detectCollisions = true;
        cc.excludeLayers = 0;
        cc.includeLayers = 0;
    }

    /// <summary>
    /// Undoes OnStartNetwork's subscriptions.
    /// </summary>
    public override void OnStopNetwork()
    {
        base.OnStopNetwork();
        UnbindSocialSyncHandlers();
        _displayName.OnChange -= OnDisplayNameChanged;
        _race.OnChange -= OnRaceChanged;
        _playerClass.OnChange -= OnClassChanged;
    }

    /// <summary>
    /// Client start; targeting runs only for the owner. The owner resolves its identity from
    /// GameSession, enables its motor, binds the camera, adds its UI and applies appearance and
    /// loadout locally, then pushes its appearance to the server. Remote copies use the synced
    /// values and disable their CharacterController.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();

        TargetingSystem targeting = GetComponent<TargetingSystem>();
        if (targeting != null)
            targeting.enabled = IsOwner;

        if (IsOwner)
        {
            GameSession.Ensure().RestoreIdentityFromRoster();
            PlayerClass pc = ResolveOwnerClass();
            RaceId race = ResolveOwnerRace();
            string ownName = ResolveOwnerName();

            NetworkPlayerMotor motor = GetComponent<NetworkPlayerMotor>();
            if (motor != null)
                motor.enabled = true;

            BindOwnerCamera();

            if (GetComponent<PlayerSocialUI>() == null)
                gameObject.AddComponent<PlayerSocialUI>();
            if (GetComponent<UnitFramesUI>() == null)
                gameObject.AddComponent<UnitFramesUI>();

            bool arena = SceneFlow.IsArena;
            ApplyAppearanceLocal(ownName, race, pc);
            ClassLoadout loadout = TryGetComponent(out ClassLoadout own)
                ? own : gameObject.AddComponent<ClassLoadout>();
            loadout.Apply(pc, arena);

            // Sends name, race, faction and class to the server, which checks and syncs them and
            // may teleport the player to the hub spawn.
            TryPushLocalAppearance();
            HubBootstrap.DestroyLocalFactoryPlayers();
            HubBootstrap.BindCameraToOwnerOrLocal();

            // The hub name follows the faction in GameSession, not the synced _faction.
            string hubName = GameSession.Ensure().Faction == FactionId.Dusk
                ? "Dusk Hold (oost)"
                : "Dawn Keep (west)";
            PlayerChat.AddLocalSystem(
                "Welkom in " + hubName + ". Enter = chat · /s /y /1 /p · Alt+Z = Edit HUD.");
            gameObject.name = "★ YOU (Player)";
            Debug.Log(
                $"[ArenaNet] Jouw character in Hierarchy: '{name}' class={pc} "
                + $"path={GetHierarchyPath(transform)}",
                gameObject);
        }
        else
        {
            ApplyAppearanceLocal(
                _displayName.Value,
                (RaceId)_race.Value,
                (PlayerClass)_playerClass.Value);
            // Only the owner's copy keeps an active CharacterController.
            CharacterController ghostCc = GetComponent<CharacterController>();
            if (ghostCc != null)
                ghostCc.enabled = false;

            if (!string.IsNullOrEmpty(_displayName.Value))
                gameObject.name = "NetPlayer_" + _displayName.Value;
        }
    }

    /// <summary>
    /// Builds a slash-joined path from the root down, e.g. World/Players/Hero.
    /// </summary>
    private static string GetHierarchyPath(Transform t)
    {
        string path = t.name;
        while (t.parent != null)
        {
            t = t.parent;
            path = t.name + "/" + path;
        }
        return path;
    }

    /// <summary>
    /// Pushes appearance for the first controller owned here, and does nothing while no
    /// NetworkManager exists.
    /// </summary>
    public static void TryPushLocalAppearance()
    {
        if (!InstanceFinderReady())
            return;
        NetworkPlayerController[] all = FindObjectsByType<NetworkPlayerController>(
            FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        for (int i = 0; i < all.Length; i++)
        {
            NetworkPlayerController p = all[i];
            if (p != null && p.IsOwner)
            {
                p.PushFromGameSession();
                break;
            }
        }
    }

    private static bool InstanceFinderReady()
    {
        return FishNet.InstanceFinder.NetworkManager != null;
    }

    /// <summary>
    /// Owner only. It reads identity from GameSession and makes race and faction agree: race is
    /// clamped to the faction, then the faction is taken from that race. An unplayable class falls
    /// back to Dps before sending.
    /// </summary>
    public void PushFromGameSession()
    {
        if (!IsOwner)
            return;
        GameSession g = GameSession.Ensure();
        g.RestoreIdentityFromRoster();
        string pushName = ResolveOwnerName();
        RaceId pushRace = ResolveOwnerRace();
        FactionId pushFaction = g.Faction;
        PlayerClass pc = ResolveOwnerClass();
        pushRace = FactionRules.ClampRaceToFaction(pushRace, pushFaction);
        pushFaction = FactionRules.FactionOf(pushRace);
        if (!PlayerClassInfo.IsPlayable(pc))
            pc = PlayerClass.Dps;

        ServerSetAppearance(pushName, (int)pushRace, (int)pushFaction, (int)pc);
    }

    /// <summary>
    /// The active character's roster slot wins over SelectedClass, and an unplayable class becomes
    /// Dps.
    /// </summary>
    public static PlayerClass ResolveOwnerClass()
    {
        GameSession g = GameSession.Ensure();
        g.RestoreIdentityFromRoster();
        PlayerClass pc = g.SelectedClass;
        if (!string.IsNullOrEmpty(g.ActiveCharacterId))
        {
            CharacterSlotData slot = CharacterRoster.Find(g.ActiveCharacterId);
            if (slot != null)
                pc = slot.Class;
        }

        if (!PlayerClassInfo.IsPlayable(pc))
            pc = PlayerClass.Dps;
        return pc;
    }

    public static RaceId ResolveOwnerRace()
    {
        GameSession g = GameSession.Ensure();
        g.RestoreIdentityFromRoster();
        return g.Race;
    }

    /// <summary>
    /// Name priority: the active roster slot's displayName, then GameSession.CharacterName, then
    /// "Hero".
    /// </summary>
    public static string ResolveOwnerName()
    {
        GameSession g = GameSession.Ensure();
        g.RestoreIdentityFromRoster();
        if (!string.IsNullOrEmpty(g.ActiveCharacterId))
        {
            CharacterSlotData slot = CharacterRoster.Find(g.ActiveCharacterId);
            if (slot != null && !string.IsNullOrEmpty(slot.displayName))
                return slot.displayName;
        }

        if (!string.IsNullOrEmpty(g.CharacterName))
            return g.CharacterName;
        return "Hero";
    }

    /// <summary>
    /// Marks the hub spawn as done, so a later ServerSetAppearance teleports only on a faction
    /// change.
    /// </summary>
    public void ServerMarkHubSpawnPlaced()
    {
        if (IsServerInitialized)
            _hubSpawnPlaced = true;
    }

    /// <summary>
    /// Server-side check of a pushed appearance. A blank name becomes Hero, an undefined race
    /// becomes Human, and an undefined faction follows the race. Race is then clamped to faction
    /// and faction taken from race again, and an unplayable class becomes Dps.
    /// </summary>
    [ServerRpc]
    private void ServerSetAppearance(string displayName, int race, int faction, int playerClass)
    {
        if (string.IsNullOrWhiteSpace(displayName))
            displayName = "Hero";

        if (!System.Enum.IsDefined(typeof(RaceId), race))
            race = (int)RaceId.Human;
        if (!System.Enum.IsDefined(typeof(FactionId), faction))
            faction = (int)FactionRules.FactionOf((RaceId)race);

        RaceId raceId = (RaceId)race;
        FactionId factionId = (FactionId)faction;
        raceId = FactionRules.ClampRaceToFaction(raceId, factionId);
        factionId = FactionRules.FactionOf(raceId);

        if (!PlayerClassInfo.IsPlayable((PlayerClass)playerClass))
            playerClass = (int)PlayerClass.Dps;

        // Compared before _faction is overwritten. Example: the first push teleports; a later push
        // with the same faction does not; a switch from Dawn to Dusk teleports to the new hub.
        bool factionChanged = _hubSpawnPlaced && _faction.Value != (int)factionId;
        bool needHubSpawn = !_hubSpawnPlaced || factionChanged;

        _displayName.Value = displayName.Trim();
        _race.Value = (int)raceId;
        _faction.Value = (int)factionId;
        _playerClass.Value = playerClass;

        // The host's own object keeps the name OnStartClient gave it.
        if (!Owner.IsLocalClient)
            name = "NetPlayer_" + _displayName.Value;

        ApplyAppearanceLocal(_displayName.Value, raceId, (PlayerClass)playerClass);

        if (needHubSpawn)
        {
            TeleportToFactionHubSpawn(factionId);
            _hubSpawnPlaced = true;
        }
    }

    /// <summary>
    /// Server only, and only in the hub scene. The host's local player may use a GameSession spawn
    /// override; everyone else uses the hub's faction spawn point, and a missing hub or point
    /// leaves the player where it is. The pose is snapped to the ground before the move.
    /// </summary>
    private void TeleportToFactionHubSpawn(FactionId faction)
    {
        if (!IsServerInitialized || !SceneFlow.IsHub)
            return;

        HubBuilder hub = FindAnyObjectByType<HubBuilder>();
        hub?.EnsureReady();

        Vector3 pos;
        Quaternion rot;

        GameSession session = GameSession.Instance;
        if (Owner.IsLocalClient && session != null && session.HasHubSpawnOverride)
        {
            pos = session.HubSpawnOverride;
            rot = Quaternion.Euler(0f, session.HubSpawnYaw, 0f);
        }
        else
        {
            if (hub == null)
                return;
            Transform point = hub.SpawnForFaction(faction);
            if (point == null)
                return;
            pos = point.position;
            rot = point.rotation;
        }
        pos = GroundPlane.SnapPoseToGround(pos, 0.05f);

        // An enabled CharacterController can override a direct transform write. It is therefore
        // disabled around the move, and Physics.SyncTransforms hands the new pose to physics
        // before it is re-enabled.
        CharacterController cc = GetComponent<CharacterController>();
        if (cc != null)
            cc.enabled = false;

        transform.SetPositionAndRotation(pos, rot);
        Physics.SyncTransforms();

        if (cc != null)
            cc.enabled = true;

        NetworkPlayerMotor motor = GetComponent<NetworkPlayerMotor>();
        motor?.NotifySpawnedOnGround();
    }

    /// <summary>
    /// Each change handler re-applies the full appearance with the new value and the current
    /// others, on server and clients alike.
    /// </summary>
    private void OnDisplayNameChanged(string prev, string next, bool asServer)
    {
        ApplyAppearanceLocal(next, (RaceId)_race.Value, (PlayerClass)_playerClass.Value);
    }

    private void OnRaceChanged(int prev, int next, bool asServer)
    {
        ApplyAppearanceLocal(_displayName.Value, (RaceId)next, (PlayerClass)_playerClass.Value);
    }

    private void OnClassChanged(int prev, int next, bool asServer)
    {
        ApplyAppearanceLocal(_displayName.Value, (RaceId)_race.Value, (PlayerClass)next);
    }

    /// <summary>
    /// Sets team data on every instance. Instances without a started client hide the placeholder,
    /// disable the animator and stop there. Clients apply the visual, hide the placeholder and
    /// strip the root's own mesh, keeping the click volume. The owner re-applies its loadout only
    /// when the class actually changed.
    /// </summary>
    private void ApplyAppearanceLocal(string displayName, RaceId race, PlayerClass playerClass)
    {
        if (_team == null)
        {
            _team = GetComponent<TeamMember>();
            if (_team == null)
                _team = gameObject.AddComponent<TeamMember>();
        }
        _team.displayName = displayName;
        _team.team = TeamId.Ally;
        _team.role = PlayerClassInfo.ToRole(playerClass);

        if (!IsClientStarted)
        {
            if (_placeholder != null)
                _placeholder.gameObject.SetActive(false);
            UnitAnimDriver anim = GetComponent<UnitAnimDriver>();
            if (anim != null)
                anim.enabled = false;
            return;
        }

        if (_visual == null)
        {
            _visual = GetComponent<UnitVisual>();
            if (_visual == null)
                _visual = gameObject.AddComponent<UnitVisual>();
        }
        _visual.Apply(race, playerClass);

        if (_placeholder != null)
            _placeholder.gameObject.SetActive(false);

        MeshFilter mf = GetComponent<MeshFilter>();
        MeshRenderer mr = GetComponent<MeshRenderer>();
        // The root's MeshFilter is removed and its renderer hidden, leaving the UnitVisual model.
        if (mf != null)
            Destroy(mf);
        if (mr != null)
            mr.enabled = false;

        NetworkPlayerClickVolume.Ensure(gameObject);

        if (IsOwner && PlayerClassInfo.IsPlayable(playerClass))
        {
            ClassLoadout loadout = TryGetComponent(out ClassLoadout own)
                ? own : gameObject.AddComponent<ClassLoadout>();
            if (loadout.CurrentClass != playerClass)
                loadout.Apply(playerClass, SceneFlow.IsArena);
        }
    }

    /// <summary>
    /// Uses Camera.main, or creates one with an AudioListener, then attaches a ThirdPersonCamera
    /// that targets this player.
    /// </summary>
    private void BindOwnerCamera()
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            GameObject camObj = new GameObject("Main Camera");
            camObj.tag = "MainCamera";
            cam = camObj.AddComponent<Camera>();
            cam.clearFlags = CameraClearFlags.Skybox;
            cam.fieldOfView = 60f;
            if (camObj.GetComponent<AudioListener>() == null)
                camObj.AddComponent<AudioListener>();
        }

        ThirdPersonCamera tp = cam.GetComponent<ThirdPersonCamera>();
        if (tp == null)
            tp = cam.gameObject.AddComponent<ThirdPersonCamera>();

        tp.enabled = true;
        tp.SetTarget(transform);
        gameObject.name = "★ YOU (Player)";
    }

    /// <summary>
    /// Every owner frame, this keeps the ThirdPersonCamera enabled and aimed at this player.
    /// Without one, a simple follow lerps toward 6 up and 10 along negative z. At a deltaTime of
    /// 1/60 it closes about 13% of the gap per frame, then looks 1.2 above the pivot.
    /// </summary>
    private void FollowOwnerCamera()
    {
        Camera cam = Camera.main;
        if (cam == null)
            return;

        ThirdPersonCamera tp = cam.GetComponent<ThirdPersonCamera>();
        if (tp != null)
        {
            if (!tp.enabled)
                tp.enabled = true;
            if (tp.target != transform)
                tp.SetTarget(transform);
            return;
        }

        Vector3 desired = transform.position + new Vector3(0f, 6f, -10f);
        cam.transform.position = Vector3.Lerp(
            cam.transform.position,
            desired,
            Time.deltaTime * 8f);
        cam.transform.LookAt(transform.position + Vector3.up * 1.2f);
    }
}
