/*
 * Turns an NPC GameObject into a town combatant that is hostile to players of other factions and
 * respawns at home. Ensure adds or re-binds the component and its combat parts: team, crowd
 * control, health, health bar and click volume. When Health raises Died, the NPC plays its death,
 * hides its renderers after 4 seconds and sets a respawn time. Update polls that time. Respawn
 * then moves the NPC back to the position and rotation captured on first setup and restores full
 * health.
 */
using UnityEngine;

/// <summary>
/// LFR or server-spawned town NPC: home respawn + FFA-hostile to players of another faction (town ally).
/// </summary>
[DisallowMultipleComponent]
public class HubTownNpc : MonoBehaviour
{
    [SerializeField] private FactionId townFaction;
    [SerializeField] private float maxHp = 180f;
    [SerializeField] private float respawnSeconds = 300f;

    private Health _health;
    private float _respawnAt = -1f;
    private Vector3 _homePos;
    private Quaternion _homeRot;
    private bool _dead;
    private bool _homeCaptured;

    public FactionId TownFaction => townFaction;
    public bool IsDead => _dead;

    /// <summary>Attach combat + respawn joint to an NPC GameObject (LFR or server). Re-calling re-binds faction (F5-safe).</summary>
    public static HubTownNpc Ensure(GameObject npc, FactionId townFaction, string displayName, float hp = 180f)
    {
        if (npc == null) return null;
        HubTownNpc existing = npc.GetComponent<HubTownNpc>();
        // When the component already exists, faction and max HP are overwritten and the combat
        // parts are rebuilt. The home position captured on first setup is kept.
        if (existing != null)
        {
            existing.townFaction = townFaction;
            existing.maxHp = hp;
            existing.EnsureCombatBits(displayName);
            return existing;
        }

        HubTownNpc joint = npc.AddComponent<HubTownNpc>();
        joint.townFaction = townFaction;
        joint.maxHp = hp;
        joint.Build(displayName);
        return joint;
    }

    public bool IsHostileTo(GameObject attacker)
    {
        // A dead NPC is never hostile.
        if (attacker == null || _dead) return false;
        NetworkPlayerController player = attacker.GetComponent<NetworkPlayerController>();
        // Player attackers are judged by their own faction. Any other attacker falls back to the
        // local GameSession faction, and with no session the NPC is not hostile.
        if (player != null) return !FactionRules.SameFaction(player.Faction, townFaction);
        GameSession gs = GameSession.Instance;
        return gs != null && !FactionRules.SameFaction(gs.Faction, townFaction);
    }

    private void Build(string displayName)
    {
        CaptureHome();
        EnsureCombatBits(displayName);
    }

    private void CaptureHome()
    {
        _homePos = transform.position;
        _homeRot = transform.rotation;
        _homeCaptured = true;
    }

    private void EnsureCombatBits(string displayName)
    {
        // Covers the re-bind path on a component that was added without going through Build.
        if (!_homeCaptured) CaptureHome();

        // Existing TeamMember and Health components are reused. Team and role are overwritten each
        // time, and the display name only when one is given.
        TeamMember tm = TryGetComponent(out TeamMember member) ? member : gameObject.AddComponent<TeamMember>();
        tm.team = TeamId.Ally;
        tm.role = ClassRole.Dps;
        if (!string.IsNullOrEmpty(displayName)) tm.displayName = displayName;

        if (GetComponent<CrowdControl>() == null) gameObject.AddComponent<CrowdControl>();
        if (GetComponent<SchoolLock>() == null) gameObject.AddComponent<SchoolLock>();
        if (GetComponent<DiminishingReturns>() == null) gameObject.AddComponent<DiminishingReturns>();

        _health = TryGetComponent(out Health h) ? h : gameObject.AddComponent<Health>();
        _health.SetDestroyOnDeath(false);
        // The second argument is whether the NPC is currently alive.
        _health.SetMaxHp(maxHp, !_dead);
        // Removing the handler before adding it keeps repeated Ensure calls from subscribing
        // OnDied more than once.
        _health.Died -= OnDied;
        _health.Died += OnDied;
        if (GetComponent<HealthBar>() == null) gameObject.AddComponent<HealthBar>();

        NetworkPlayerClickVolume.Ensure(gameObject);
        UnitGhostCollision.Apply(gameObject);
        if (GetComponent<UnitAnimDriver>() == null) gameObject.AddComponent<UnitAnimDriver>();
    }

    private void OnDestroy()
    {
        if (_health != null) _health.Died -= OnDied;
    }

    private void OnDied(Health _)
    {
        // Repeated Died events during one death are ignored.
        if (_dead) return;
        _dead = true;
        // For example, dying at time 100 with respawnSeconds 300 sets the respawn for time 400.
        _respawnAt = Time.time + respawnSeconds;
        GetComponent<UnitAnimDriver>()?.PlayDeath();
        GetComponent<NpcInteract>()?.ForceClose();
        Invoke(nameof(HideCorpse), 4f);
    }

    private void HideCorpse()
    {
        // Guards against a respawn that happens before this call.
        if (!_dead) return;
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            if (r != null) r.enabled = false;
        HealthBar bar = GetComponent<HealthBar>();
        if (bar != null) bar.enabled = false;
    }

    private void Update()
    {
        if (!_dead || _respawnAt < 0f) return;
        if (Time.time < _respawnAt) return;
        Respawn();
    }

    private void Respawn()
    {
        // Cancels a pending HideCorpse when respawnSeconds is shorter than the 4-second hide
        // delay.
        CancelInvoke();
        _dead = false;
        _respawnAt = -1f;

        transform.SetPositionAndRotation(_homePos, _homeRot);

        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            if (r != null) r.enabled = true;
        HealthBar bar = GetComponent<HealthBar>();
        if (bar != null) bar.enabled = true;

        _health?.ResurrectFull();
        GetComponent<UnitAnimDriver>()?.ResetAfterDeath();
        GetComponent<CrowdControl>()?.Clear();
    }
}
