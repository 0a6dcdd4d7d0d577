/*
 * Runs the player mage's combat: it takes hotkeys or HUD button presses, checks the global
 * cooldown, school locks, target, range, line of sight and mana, and then either fires a homing
 * projectile at once or starts a timed cast that Update advances every frame. Cooldowns and the
 * global cooldown are stored as absolute Time.time deadlines, so zero means ready, and the
 * *Remaining properties turn them into HUD countdowns. A Bolt or Polymorph cast keeps its kind,
 * target and end time in fields. Moving, losing line of sight, target death, a kick or being
 * polymorphed clears those fields, and only a cast that completes applies its effect and starts
 * its own cooldown. Awake creates or fetches the sibling components that the other methods look up
 * with GetComponent.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>Mage DPS — Bolt (Q, cast), Snare (E), Kick (R). Seeks current <see cref="TargetingSystem"/> target.</summary>
public class DpsCombat : MonoBehaviour
{
    /// <summary>
    /// If left unassigned, Awake fills this from the same GameObject or adds a new TargetingSystem,
    /// so later code treats null only as a fallback.
    /// </summary>
    [SerializeField] private TargetingSystem targeting;
    /// <summary>
    /// Awake always overwrites this with the sibling ManaResource, adding one if needed, so a value
    /// assigned in the Inspector is discarded.
    /// </summary>
    [SerializeField] private ManaResource mana;

    [Header("Bolt (Q)")]
    [SerializeField] private float boltDamage = 28f;
    [SerializeField] private float boltSpeed = 24f;
    [SerializeField] private float boltLifetime = 4f;
    [SerializeField] private float boltHitRadius = 0.55f;
    [SerializeField] private float boltCooldown = 0.6f;
    /// <summary>
    /// Awake resets this and several other fields below to fixed values, so Inspector edits to the
    /// reset fields have no effect at runtime.
    /// </summary>
    [SerializeField] private float boltCastTime = 1.5f;
    [SerializeField] private float boltManaCost = 14f;
    [SerializeField] private Color boltColor = new Color(0.3f, 0.85f, 1f, 1f);

    [Header("Snare (E) — no DR")]
    [SerializeField] private float snareDamage = 8f;
    [SerializeField] private float snareSpeed = 20f;
    [SerializeField] private float snareLifetime = 4f;
    [SerializeField] private float snareHitRadius = 0.5f;
    [SerializeField] private float snareCooldown = 6f;
    /// <summary>
    /// Passed unchanged to SpellProjectile.InitHoming together with snareDuration; FireHoming's
    /// defaults of 1 and 0 mark a projectile that carries no snare.
    /// </summary>
    [SerializeField] private float snareFactor = 0.35f;
    [SerializeField] private float snareDuration = 3.5f;
    [SerializeField] private float snareManaCost = 18f;
    [SerializeField] private Color snareColor = new Color(0.35f, 0.65f, 1f, 1f);

    [Header("Interrupt (R)")]
    [SerializeField] private float interruptCooldown = 18f;
    [SerializeField] private float interruptManaCost = 15f;
    /// <summary>
    /// Used twice in CastInterrupt: it is passed to the AI's TryInterrupt, and it is also the
    /// length of the SchoolLock placed on the target.
    /// </summary>
    [SerializeField] private float schoolLockDuration = 4f;
    /// <summary>
    /// Kick range is checked against this plain distance rather than CombatRanges.InSpell, which
    /// the other spells use through GetValidTarget.
    /// </summary>
    [SerializeField] private float interruptRange = 40f;

    [Header("Polymorph (F)")]
    [SerializeField] private float polyCastTime = 1.5f;
    [SerializeField] private float polyBaseDuration = 6f;
    [SerializeField] private float polyCooldown = 8f;
    [SerializeField] private float polyManaCost = 20f;
    [SerializeField] private Color polyCastColor = new Color(1f, 0.75f, 0.95f);

    [Header("Ice Lance (1) — instant, 5x on rooted")]
    [SerializeField] private float lanceDamage = 8f;
    [SerializeField] private float lanceRootedMult = 5f;
    [SerializeField] private float lanceSpeed = 32f;
    [SerializeField] private float lanceLifetime = 3.5f;
    [SerializeField] private float lanceHitRadius = 0.45f;
    [SerializeField] private float lanceCooldown = 0.75f;
    [SerializeField] private float lanceManaCost = 8f;
    [SerializeField] private Color lanceColor = new Color(0.55f, 0.85f, 1f);

    [Header("Frost Nova (2) — AoE root")]
    [SerializeField] private float novaRadius = 10f;
    [SerializeField] private float novaRootDuration = 5f;
    [SerializeField] private float novaCooldown = 20f;
    [SerializeField] private float novaManaCost = 22f;
    [SerializeField] private float novaDamage = 4f;

    [Header("Trinket (T)")]
    [SerializeField] private float trinketCooldown = 120f;

    [Header("Shared")]
    [SerializeField] private float spawnHeight = 1.2f;
    [SerializeField] private float spawnForward = 0.6f;
    [SerializeField] private float eyeHeight = 1.2f;
    [SerializeField] private float projectileScale = 0.35f;
    /// <summary>
    /// Time added to _gcdUntil by TriggerGcd; while it runs, every spell except the kick and the
    /// trinket is refused by BlockedByGcd.
    /// </summary>
    [SerializeField] private float globalCooldown = 0.5f;

    /// <summary>
    /// Each _next*Time holds the Time.time at which that ability becomes usable again;
    /// ResetCombatState sets them to 0, which is always in the past.
    /// </summary>
    private float _nextBoltTime;
    private float _nextSnareTime;
    private float _nextInterruptTime;
    private float _nextPolyTime;
    private float _nextLanceTime;
    private float _nextNovaTime;
    private float _nextTrinketTime;
    private float _gcdUntil;
    /// <summary>
    /// Only the most recent hint is kept, and it is shown until _castHintUntil.
    /// </summary>
    private string _castHint;
    private float _castHintUntil;
    private GameObject _castOrb;
    /// <summary>
    /// Set from boltCastTime or polyCastTime when a cast begins, and used as the divisor in
    /// CastProgress.
    /// </summary>
    private float _activeCastDuration = 1.5f;

    /// <summary>
    /// None means no cast is in progress; IsCasting, CurrentCastSchool and the cancel paths all
    /// read this one field.
    /// </summary>
    private enum CastKind { None, Bolt, Poly }
    private CastKind _castKind = CastKind.None;
    private float _castEndTime;
    /// <summary>
    /// Captured when the cast begins, so switching targets during the cast does not redirect it;
    /// TickActiveCast and FinishActiveCast use only this reference.
    /// </summary>
    private Health _castTarget;

    public float BoltCooldown => boltCooldown;
    public float SnareCooldown => snareCooldown;
    public float InterruptCooldown => interruptCooldown;
    public float PolyCooldown => polyCooldown;
    public float LanceCooldown => lanceCooldown;
    public float NovaCooldown => novaCooldown;
    public float TrinketCooldown => trinketCooldown;
    public float GlobalCooldown => globalCooldown;
    public float BoltManaCost => boltManaCost;
    public float SnareManaCost => snareManaCost;
    public float InterruptManaCost => interruptManaCost;
    public float PolyManaCost => polyManaCost;
    public float LanceManaCost => lanceManaCost;
    public float NovaManaCost => novaManaCost;

    /// <summary>
    /// Clamped at zero, so the value is 0 rather than negative once the deadline has passed.
    /// Example: _nextBoltTime 12.0 at Time.time 11.4 gives 0.6.
    /// </summary>
    public float BoltCooldownRemaining => Mathf.Max(0f, _nextBoltTime - Time.time);
    public float SnareCooldownRemaining => Mathf.Max(0f, _nextSnareTime - Time.time);
    public float InterruptCooldownRemaining => Mathf.Max(0f, _nextInterruptTime - Time.time);
    public float PolyCooldownRemaining => Mathf.Max(0f, _nextPolyTime - Time.time);
    public float LanceCooldownRemaining => Mathf.Max(0f, _nextLanceTime - Time.time);
    public float NovaCooldownRemaining => Mathf.Max(0f, _nextNovaTime - Time.time);
    public float TrinketCooldownRemaining => Mathf.Max(0f, _nextTrinketTime - Time.time);
    public float GcdRemaining => Mathf.Max(0f, _gcdUntil - Time.time);
    /// <summary>
    /// The 0.01 s margin treats a few leftover milliseconds as no GCD, which matches the threshold
    /// used by TrinketReady.
    /// </summary>
    public bool OnGcd => GcdRemaining > 0.01f;
    public bool TrinketReady => TrinketCooldownRemaining <= 0.01f;
    public bool IsCasting => _castKind != CastKind.None;
    /// <summary>
    /// Looks up the component on every access rather than caching it.
    /// </summary>
    public Health Health => GetComponent<Health>();
    public ManaResource Mana => mana;
    /// <summary>
    /// Reports 0 when idle, even though _activeCastDuration keeps its last value.
    /// </summary>
    public float ActiveCastDuration => _castKind == CastKind.None ? 0f : _activeCastDuration;
    /// <summary>
    /// Bolt reports Frost and Polymorph reports Arcane, which is the school TryReceiveKick's caller
    /// is expected to lock.
    /// </summary>
    public SpellSchool CurrentCastSchool => _castKind switch
    {
        CastKind.Bolt => SpellSchool.Frost,
        CastKind.Poly => SpellSchool.Arcane,
        _ => SpellSchool.None
    };

    public float CastProgress
    {
        get
        {
            // Guards against dividing by a near-zero duration and returns an empty bar when idle.
            if (_castKind == CastKind.None || _activeCastDuration <= 0.01f)
                return 0f;
            // Example: duration 1.5 s, end at 10.5, Time.time 10.0 gives left 0.5 and progress 1 −
            // 0.5/1.5 ≈ 0.67. Once the end time passes, left clamps to 0 and progress stays at 1
            // until TickActiveCast finishes the cast.
            float left = Mathf.Max(0f, _castEndTime - Time.time);
            return 1f - left / _activeCastDuration;
        }
    }

    private void Awake()
    {
        if (targeting == null)
            targeting = GetComponent<TargetingSystem>();
        if (targeting == null)
            targeting = gameObject.AddComponent<TargetingSystem>();

        if (GetComponent<Health>() == null)
            gameObject.AddComponent<Health>();

        // The unit is always marked as the ally DPS player named "You", whatever the component
        // held before.
        var team = GetComponent<TeamMember>();
        if (team == null)
            team = gameObject.AddComponent<TeamMember>();
        team.team = TeamId.Ally;
        team.role = ClassRole.Dps;
        team.displayName = "You";

        mana = GetComponent<ManaResource>();
        if (mana == null)
            mana = gameObject.AddComponent<ManaResource>();
        // Mana is reconfigured on every Awake, so values set on the ManaResource in the Inspector
        // are replaced here.
        mana.Configure(100f, 7f, true);

        if (GetComponent<SchoolLock>() == null)
            gameObject.AddComponent<SchoolLock>();
        if (GetComponent<CrowdControl>() == null)
            gameObject.AddComponent<CrowdControl>();
        if (GetComponent<DiminishingReturns>() == null)
            gameObject.AddComponent<DiminishingReturns>();

        // These assignments run after deserialization, so they override any Inspector values for
        // these fields on every load.
        boltCastTime = 1.5f;
        boltDamage = 28f;
        boltCooldown = 0.6f;
        boltManaCost = 14f;
        schoolLockDuration = 4f;
        interruptCooldown = 18f;
        polyCastTime = 1.5f;
        polyBaseDuration = 6f;
        trinketCooldown = 120f;
        lanceDamage = 8f;
        lanceRootedMult = 5f;
        novaRootDuration = 5f;
        novaCooldown = 20f;
        novaRadius = 8f;
        globalCooldown = 0.5f;

        if (GetComponent<CcVisualEffects>() == null)
            gameObject.AddComponent<CcVisualEffects>();
        if (GetComponent<SpellUI>() == null)
            gameObject.AddComponent<SpellUI>();
        if (GetComponent<UnitFramesUI>() == null)
            gameObject.AddComponent<UnitFramesUI>();
        if (GetComponent<PlayerDeath>() == null)
            gameObject.AddComponent<PlayerDeath>();
        if (GetComponent<RoundManager>() == null)
            gameObject.AddComponent<RoundManager>();
        if (GetComponent<GameRestart>() == null)
            gameObject.AddComponent<GameRestart>();
        // The arena is built only outside the hub scene.
        if (!SceneFlow.IsHub)
            ArenaBootstrap.EnsureArena();
    }

    /// <summary>Clears GCD, cast, and all cooldowns.</summary>
    public void ResetCombatState()
    {
        // Zero deadlines make every ability ready at once, since Time.time is never below 0.
        _nextBoltTime = 0f;
        _nextSnareTime = 0f;
        _nextInterruptTime = 0f;
        _nextPolyTime = 0f;
        _nextLanceTime = 0f;
        _nextNovaTime = 0f;
        _nextTrinketTime = 0f;
        _gcdUntil = 0f;
        _castKind = CastKind.None;
        _castTarget = null;
        _castHint = null;
        // The cast is dropped without any mana refund, unlike CancelActiveCast.
        ClearCastOrb();
    }

    /// <summary>Interrupt from another player.</summary>
    public bool TryReceiveKick(SpellSchool school, float lockSeconds)
    {
        // Returns false when nothing is being cast, so the caller can tell that the kick missed.
        if (_castKind == CastKind.None)
            return false;
        // A kick clears the cast with no mana refund, and the cooldown is not started because
        // FinishActiveCast never runs.
        _castKind = CastKind.None;
        _castTarget = null;
        ShowHint("Kicked!");
        ClearCastOrb();
        // The lock component is created on demand if Awake's copy is missing.
        var locks = TryGetComponent(out SchoolLock sl) ? sl : gameObject.AddComponent<SchoolLock>();
        locks.LockSchool(school, lockSeconds);
        return true;
    }

    /// <summary>Cancel cast (e.g. player died).</summary>
    public void CancelActiveCast(bool refund = true)
    {
        if (_castKind == CastKind.None)
            return;
        // Mana was spent when the cast began, so the refund matches the cost of whichever spell
        // was in progress.
        float cost = _castKind == CastKind.Bolt ? boltManaCost : polyManaCost;
        CancelCast("Cancelled.", refund ? cost : 0f);
    }

    private void Update()
    {
        // While paused, no input is read and no cast advances, so cast end times keep counting in
        // Time.time but are only checked once play resumes.
        if (Time.timeScale <= 0f)
            return;

        var kb = Keyboard.current;
        if (kb == null)
            return;

        var cc = GetComponent<CrowdControl>();
        // While polymorphed, the player's own cast and its orb are dropped without a refund or a
        // hint, and only the trinket answers, since breaking the polymorph is what it is for.
        if (cc != null && cc.IsPolymorphed)
        {
            if (_castKind != CastKind.None)
            {
                _castKind = CastKind.None;
                _castTarget = null;
                ClearCastOrb();
            }
            // When the HUD owns the hotkeys, the trinket key is ignored here and
            // TryActivateFromHud handles the button instead.
            if (!HudController.OwnsAbilityHotkeys && KeybindManager.Pressed(KeybindManager.Action.DpsTrinket)
                && Time.time >= _nextTrinketTime)
                UseTrinket();
            return;
        }

        if (_castKind != CastKind.None)
        {
            // Movement is read directly from the W, A, S and D keys, not from KeybindManager, so
            // rebinding movement does not change what cancels a cast.
            if (HasMovementKeys(kb))
            {
                float cost = _castKind == CastKind.Bolt ? boltManaCost : polyManaCost;
                CancelCast("Interrupted by moving.", cost);
                return;
            }
            // Returning here keeps every other hotkey, the trinket included, unavailable for the
            // rest of the cast.
            TickActiveCast();
            return;
        }

        // Don't cast spells while rebinding a key in Options.
        if (OptionsMenu.Instance != null && OptionsMenu.Instance.IsListening)
            return;

        // HUD buttons own input when the canvas is present (avoids double-fire).
        if (HudController.OwnsAbilityHotkeys)
            return;

        // These checks are not else-ifs, so several keys pressed in one frame are tried in this
        // order; a Bolt that starts triggers the GCD, and a Lance, Nova, Snare or Poly pressed in
        // the same frame then fails with a GCD hint, while Kick and Trinket still go through.
        if (KeybindManager.Pressed(KeybindManager.Action.DpsBolt) && Time.time >= _nextBoltTime)
            BeginBolt();

        if (KeybindManager.Pressed(KeybindManager.Action.DpsLance) && Time.time >= _nextLanceTime)
            CastIceLance();

        if (KeybindManager.Pressed(KeybindManager.Action.DpsNova) && Time.time >= _nextNovaTime)
            CastFrostNova();

        if (KeybindManager.Pressed(KeybindManager.Action.DpsSnare) && Time.time >= _nextSnareTime)
            CastSnare();

        if (KeybindManager.Pressed(KeybindManager.Action.DpsKick) && Time.time >= _nextInterruptTime)
            CastInterrupt();

        if (KeybindManager.Pressed(KeybindManager.Action.DpsPoly) && Time.time >= _nextPolyTime)
            BeginPoly();

        if (KeybindManager.Pressed(KeybindManager.Action.DpsTrinket) && Time.time >= _nextTrinketTime)
            UseTrinket();
    }

    /// <summary>Activates an ability from a HUD button instead of a key press.</summary>
    public bool TryActivateFromHud(KeybindManager.Action action)
    {
        // A disabled component or a paused game refuses all HUD activations.
        if (!enabled || Time.timeScale <= 0f)
            return false;

        // HUD activation mirrors the keyboard path, but it refuses while a cast is in progress. A
        // button press therefore cannot cancel or overlap a cast, and under polymorph only the
        // trinket works.
        if (_castKind != CastKind.None)
            return false;
        var cc = GetComponent<CrowdControl>();
        if (cc != null && cc.IsPolymorphed && action != KeybindManager.Action.DpsTrinket)
            return false;

        switch (action)
        {
            // A true result only means the cooldown allowed the call; the spell method can still
            // stop on the GCD, target, range, line of sight or mana and show a hint instead.
            case KeybindManager.Action.DpsBolt:
                if (Time.time < _nextBoltTime) return false;
                BeginBolt();
                return true;
            case KeybindManager.Action.DpsLance:
                if (Time.time < _nextLanceTime) return false;
                CastIceLance();
                return true;
            case KeybindManager.Action.DpsNova:
                if (Time.time < _nextNovaTime) return false;
                CastFrostNova();
                return true;
            case KeybindManager.Action.DpsSnare:
                if (Time.time < _nextSnareTime) return false;
                CastSnare();
                return true;
            case KeybindManager.Action.DpsKick:
                if (Time.time < _nextInterruptTime) return false;
                CastInterrupt();
                return true;
            case KeybindManager.Action.DpsPoly:
                if (Time.time < _nextPolyTime) return false;
                BeginPoly();
                return true;
            case KeybindManager.Action.DpsTrinket:
                if (Time.time < _nextTrinketTime) return false;
                UseTrinket();
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Shows the remaining GCD as a hint, for example "GCD 0.3s", and returns true so the caller
    /// stops before spending anything.
    /// </summary>
    private bool BlockedByGcd()
    {
        if (!OnGcd)
            return false;
        ShowHint($"GCD {GcdRemaining:0.0}s");
        return true;
    }

    private void TriggerGcd()
    {
        _gcdUntil = Time.time + globalCooldown;
        // Tells AutoAttack that an ability started; Kick and Trinket make the same call without
        // starting the GCD.
        GetComponent<AutoAttack>()?.OnCombatAbilityStarted(false);
    }

    private static bool HasMovementKeys(Keyboard keyboard) =>
        keyboard.wKey.isPressed || keyboard.aKey.isPressed || keyboard.sKey.isPressed || keyboard.dKey.isPressed;

    /// <summary>
    /// A refund of 0 skips the mana call; callers pass 0 when the target died and the spell's cost
    /// when the cast was broken by movement or line of sight.
    /// </summary>
    private void CancelCast(string reason, float refund)
    {
        _castKind = CastKind.None;
        _castTarget = null;
        ClearCastOrb();
        if (refund > 0f && mana != null)
            mana.Refund(refund);
        ShowHint(reason);
    }

    private void ClearCastOrb()
    {
        // Destroying and nulling the orb makes repeated calls harmless.
        if (_castOrb != null)
        {
            Destroy(_castOrb);
            _castOrb = null;
        }
    }

    private void BeginBolt()
    {
        if (BlockedByGcd())
            return;

        // CanStartCast spends the mana last, so a failed lock, movement, target or line-of-sight
        // check costs nothing.
        if (!CanStartCast(SpellSchool.Frost, boltManaCost, out var target) || target == null)
            return;

        // The GCD starts when the cast begins, but the Bolt cooldown starts only when the cast
        // completes in FinishActiveCast.
        TriggerGcd();
        _castTarget = target;
        _castKind = CastKind.Bolt;
        _activeCastDuration = boltCastTime;
        _castEndTime = Time.time + boltCastTime;
        // Any earlier orb is removed first, so at most one orb is tracked.
        ClearCastOrb();
        _castOrb = SpellVfx.SpawnCastOrb(transform, boltColor);
    }

    private void BeginPoly()
    {
        if (BlockedByGcd())
            return;

        // Mana is not spent here, so that the DR check below can still refuse the cast without
        // charging for it.
        if (!CanStartCast(SpellSchool.Arcane, false, out var target))
            return;

        var drTarget = target.GetComponent<DiminishingReturns>();
        if (drTarget == null)
            drTarget = target.gameObject.AddComponent<DiminishingReturns>();
        // Three or more DR stacks on the target refuse the cast before any mana or GCD is used.
        if (drTarget.CurrentStacks >= 3)
        {
            ShowHint("Target is immune to CC (DR).");
            return;
        }

        if (!SpendMana(polyManaCost))
            return;

        TriggerGcd();
        _castTarget = target;
        _castKind = CastKind.Poly;
        _activeCastDuration = polyCastTime;
        _castEndTime = Time.time + polyCastTime;
        ClearCastOrb();
        _castOrb = SpellVfx.SpawnCastOrb(transform, polyCastColor);
    }

    private bool CanStartCast(SpellSchool school, float manaCost, out Health locked)
    {
        return CanStartCast(school, true, out locked, manaCost);
    }

    /// <summary>
    /// Checks run in this order: school lock, then standing still, then target, then mana. Mana is
    /// spent only when every earlier check has passed.
    /// </summary>
    private bool CanStartCast(SpellSchool school, bool spendMana, out Health locked, float manaCost = 0f)
    {
        locked = null;
        var locks = GetComponent<SchoolLock>();
        if (locks != null && locks.IsLocked(school))
        {
            ShowHint($"Silenced ({school}) — {locks.TimeLeft(school):0.0}s");
            return false;
        }

        // When no keyboard is present the movement check is skipped, so HUD casts are then never
        // blocked for moving.
        var kb = Keyboard.current;
        if (kb != null && HasMovementKeys(kb))
        {
            ShowHint("Must be standing still to cast.");
            return false;
        }

        locked = GetValidTarget();
        if (locked == null)
            return false;

        if (spendMana && manaCost > 0f && !SpendMana(manaCost))
            return false;

        return true;
    }

    private void TickActiveCast()
    {
        // A destroyed or dead target ends the cast with no refund.
        if (_castTarget == null || _castTarget.IsDead)
        {
            CancelCast("Your target died.", 0f);
            return;
        }

        // Line of sight is checked every frame of the cast, and losing it refunds the full cost.
        if (!LineOfSight.HasLOS(transform, _castTarget.transform, eyeHeight))
        {
            float cost = _castKind == CastKind.Bolt ? boltManaCost : polyManaCost;
            CancelCast("Line of sight lost.", cost);
            return;
        }

        // Completion is checked only after the target and line-of-sight checks have passed in the
        // same frame.
        if (Time.time >= _castEndTime)
            FinishActiveCast();
    }

    private void FinishActiveCast()
    {
        // Cast state is copied and cleared before the effect resolves, so any early return below
        // leaves the component idle.
        var target = _castTarget;
        var kind = _castKind;
        _castKind = CastKind.None;
        _castTarget = null;
        ClearCastOrb();

        // If the target died or line of sight is lost at this point, the mana stays spent and no
        // cooldown starts.
        if (target == null || target.IsDead)
            return;

        if (!LineOfSight.HasLOS(transform, target.transform, eyeHeight))
        {
            ShowHint("Target not in line of sight.");
            return;
        }

        if (kind == CastKind.Bolt)
        {
            _nextBoltTime = Time.time + boltCooldown;
            FireHoming(target, boltColor, boltSpeed, boltDamage, boltLifetime, boltHitRadius);
            // This offset hard-codes 0.6 and 1.2 rather than using spawnForward and spawnHeight,
            // so the burst does not move if those fields change.
            SpellVfx.Burst(transform.position + transform.forward * 0.6f + Vector3.up * 1.2f, boltColor, 8, 0.35f);
        }
        else if (kind == CastKind.Poly)
        {
            _nextPolyTime = Time.time + polyCooldown;
            var cc = target.GetComponent<CrowdControl>();
            if (cc == null)
                cc = target.gameObject.AddComponent<CrowdControl>();

            // The DR check can fail here even after passing in BeginPoly, because stacks can
            // change during the cast; the cooldown has already started and the mana stays spent.
            if (!cc.TryApplyPolymorph(polyBaseDuration))
            {
                ShowHint("Target is immune to CC (DR).");
                return;
            }

            ShowHint($"Polymorphed ({cc.PolyTimeLeft:0.0}s)");
            // Combat between the player and the target is registered only when the polymorph
            // lands.
            CombatPresence.HostileBetween(gameObject, target.gameObject);
            SpellVfx.Burst(target.transform.position + Vector3.up * 1f, polyCastColor, 16, 0.8f);
        }
    }

    /// <summary>
    /// Snare is instant: it has no standing-still check, unlike the cast spells that go through
    /// CanStartCast.
    /// </summary>
    private void CastSnare()
    {
        if (BlockedByGcd())
            return;

        var locks = GetComponent<SchoolLock>();
        if (locks != null && locks.IsLocked(SpellSchool.Frost))
        {
            ShowHint($"Silenced (Frost) — {locks.TimeLeft(SpellSchool.Frost):0.0}s");
            return;
        }

        var target = GetValidTarget();
        if (target == null)
            return;

        if (!SpendMana(snareManaCost))
            return;

        TriggerGcd();
        // The cooldown starts when the projectile is fired, whether or not it hits.
        _nextSnareTime = Time.time + snareCooldown;
        FireHoming(target, snareColor, snareSpeed, snareDamage, snareLifetime, snareHitRadius, snareFactor, snareDuration);
        SpellVfx.Burst(transform.position + Vector3.up * 1.1f, snareColor, 6, 0.3f);
    }

    private void CastInterrupt()
    {
        // This path skips GCD and the hostility check in GetValidTarget, and checks only
        // existence, line of sight and its own range.
        var target = targeting != null ? targeting.CurrentTarget : null;
        if (target == null || target.IsDead)
        {
            ShowHint("You have no target.");
            return;
        }

        if (!LineOfSight.HasLOS(transform, target.transform, eyeHeight))
        {
            ShowHint("Target not in line of sight.");
            return;
        }

        if (Vector3.Distance(transform.position, target.transform.position) > interruptRange)
        {
            ShowHint("Out of range.");
            return;
        }

        // Mana is spent and the cooldown starts before the kick is resolved, so a kick on a unit
        // that is not casting still costs both.
        if (!SpendMana(interruptManaCost))
            return;

        _nextInterruptTime = Time.time + interruptCooldown;
        GetComponent<AutoAttack>()?.OnCombatAbilityStarted(false);

        var enemy = target.GetComponent<EnemyAI>();
        var healer = target.GetComponent<HealerAI>();

        // The locked school depends on the kind of AI: a casting EnemyAI loses Arcane and a
        // casting HealerAI loses Holy. An EnemyAI is checked first when both components are
        // present.
        SpellSchool school = SpellSchool.None;
        bool interrupted = false;

        if (enemy != null && enemy.IsCasting)
        {
            school = SpellSchool.Arcane;
            interrupted = enemy.TryInterrupt(schoolLockDuration);
        }
        else if (healer != null && healer.IsCasting)
        {
            school = SpellSchool.Holy;
            interrupted = healer.TryInterrupt(schoolLockDuration);
        }

        if (!interrupted)
        {
            ShowHint("Kick missed.");
            return;
        }

        // A lock component is added to the target if it lacks one, so the lock always has
        // somewhere to be recorded.
        var targetLocks = target.TryGetComponent(out SchoolLock sl) ? sl : target.gameObject.AddComponent<SchoolLock>();
        targetLocks.LockSchool(school, schoolLockDuration);
        CombatPresence.HostileBetween(gameObject, target.gameObject);
        ShowHint($"Interrupted! {school} locked {schoolLockDuration:0.#}s");
    }

    private void CastIceLance()
    {
        if (BlockedByGcd())
            return;

        var locks = GetComponent<SchoolLock>();
        if (locks != null && locks.IsLocked(SpellSchool.Frost))
        {
            ShowHint($"Silenced (Frost) — {locks.TimeLeft(SpellSchool.Frost):0.0}s");
            return;
        }

        var target = GetValidTarget();
        if (target == null)
            return;

        if (!SpendMana(lanceManaCost))
            return;

        TriggerGcd();
        // Example with the Awake values: 8 damage against a rooted target is multiplied by 5 to
        // give 40, shown as "Ice Lance SHATTER 40".
        float dmg = lanceDamage;
        var cc = target.GetComponent<CrowdControl>();
        // Rooted state is read when the lance is fired, not when it lands.
        bool rooted = cc != null && cc.IsRooted;
        if (rooted)
            dmg *= lanceRootedMult;

        _nextLanceTime = Time.time + lanceCooldown;
        FireHoming(target, lanceColor, lanceSpeed, dmg, lanceLifetime, lanceHitRadius);
        SpellVfx.Burst(transform.position + transform.forward * 0.5f + Vector3.up * 1.15f, lanceColor, 8, 0.35f);
        ShowHint(rooted ? $"Ice Lance SHATTER {dmg:0}!" : $"Ice Lance {dmg:0}");
    }

    private void CastFrostNova()
    {
        if (BlockedByGcd())
            return;

        var locks = GetComponent<SchoolLock>();
        if (locks != null && locks.IsLocked(SpellSchool.Frost))
        {
            ShowHint($"Silenced (Frost) — {locks.TimeLeft(SpellSchool.Frost):0.0}s");
            return;
        }

        // Nova needs no target, so mana and the cooldown are taken even when nobody is in range.
        if (!SpendMana(novaManaCost))
            return;

        TriggerGcd();
        _nextNovaTime = Time.time + novaCooldown;

        int rootedCount = 0;
        var selfTeam = GetComponent<TeamMember>();
        // Scans every TeamMember in the scene each cast; units with a TeamMember on the caster's
        // own team are skipped, including the caster itself.
        foreach (var mem in UnityEngine.Object.FindObjectsByType<TeamMember>(FindObjectsSortMode.None))
        {
            if (mem == null)
                continue;
            if (selfTeam != null && mem.team == selfTeam.team)
                continue;
            var h = mem.GetComponent<Health>();
            if (h == null || h.IsDead)
                continue;
            // Distance is measured in 3D from the caster's origin, using novaRadius, which Awake
            // sets to 8.
            if (Vector3.Distance(transform.position, mem.transform.position) > novaRadius)
                continue;

            // Damage is applied before the root attempt, so a root refused by DR still leaves the
            // damage.
            if (novaDamage > 0f)
                h.TakeDamage(novaDamage, gameObject);

            var cc = mem.TryGetComponent(out CrowdControl c) ? c : mem.gameObject.AddComponent<CrowdControl>();
            // rootedCount counts only roots that CrowdControl accepted, so a DR refusal reports
            // "no roots" even when enemies were hit.
            if (cc.TryApplyRoot(novaRootDuration))
                rootedCount++;
        }

        SpawnNovaVfx();
        ShowHint(rootedCount > 0 ? $"Frost Nova — {rootedCount} rooted!" : "Frost Nova — no roots (DR?)");
    }

    private void SpawnNovaVfx()
    {
        SpellVfx.Burst(transform.position + Vector3.up * 0.3f, new Color(0.5f, 0.85f, 1f), 24, novaRadius * 0.5f);
        // Ice ring shards
        for (int i = 0; i < 20; i++)
        {
            // Twenty shards spaced 2π/20 apart, which is 18° each, sit at 90% of novaRadius; with
            // the radius of 8 set in Awake that is 7.2 units out.
            float angle = i / 20f * Mathf.PI * 2f;
            Vector3 pos = transform.position + new Vector3(Mathf.Cos(angle), 0.12f, Mathf.Sin(angle)) * (novaRadius * 0.9f);
            var shard = GameObject.CreatePrimitive(PrimitiveType.Cube);
            shard.name = "NovaShard";
            shard.transform.position = pos;
            shard.transform.localScale = new Vector3(0.15f, Random.Range(0.4f, 0.9f), 0.15f);
            shard.transform.rotation = Quaternion.Euler(0f, angle * Mathf.Rad2Deg, 15f);
            var r = shard.GetComponent<Renderer>();
            if (r != null)
                r.material = ArtLibrary.LitMaterial(new Color(0.55f, 0.9f, 1f, 1f), smoothness: 0.2f);
            // The collider is removed so the shards do not block movement during their 0.65 s
            // life.
            Destroy(shard.GetComponent<Collider>());
            Destroy(shard, 0.65f);
        }
    }

    private void UseTrinket()
    {
        var cc = GetComponent<CrowdControl>();
        // The trinket works only while hard CC is active; otherwise it shows a hint and its
        // cooldown is not started.
        if (cc == null || !cc.IsHardCCd)
        {
            ShowHint("Trinket: not crowd controlled.");
            return;
        }

        cc.BreakHardCc();
        _nextTrinketTime = Time.time + trinketCooldown;
        GetComponent<AutoAttack>()?.OnCombatAbilityStarted(false);
        ShowHint("Trinket used!");
    }

    private bool SpendMana(float cost)
    {
        // With no ManaResource every spend succeeds, so abilities become free rather than blocked.
        if (mana != null && !mana.TrySpend(cost))
        {
            ShowHint("Not enough mana.");
            return false;
        }
        return true;
    }

    /// <summary>Resolve current target for spell/mana checks (works from hotkeys).</summary>
    private Health GetValidTarget()
    {
        // The first check that fails sets the only hint shown, in the order: no target, not
        // hostile, out of range, no line of sight.
        var target = targeting != null ? targeting.CurrentTarget : null;
        if (target == null || target.IsDead)
        {
            ShowHint("You have no target.");
            return null;
        }

        if (!TargetingSystem.IsHostileTo(gameObject, target))
        {
            ShowHint("Must target an enemy.");
            return null;
        }

        if (!CombatRanges.InSpell(transform.position, target.transform.position))
        {
            ShowHint("Out of range.");
            return null;
        }

        if (!LineOfSight.HasLOS(transform, target.transform, eyeHeight))
        {
            ShowHint("Target not in line of sight.");
            return null;
        }

        return target;
    }

    /// <summary>Spawns a spell bolt homing toward a <b>locked</b> target.</summary>
    private void FireHoming(Health locked, Color color, float speed, float damage, float lifetime,
        float hitRadius, float snareFactor = 1f, float snareDuration = 0f)
    {
        // Spawn point is spawnHeight up and spawnForward ahead of the caster, for example 1.2 up
        // and 0.6 forward with the defaults.
        Vector3 from = transform.position + Vector3.up * spawnHeight + transform.forward * spawnForward;
        var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        go.name = snareDuration > 0f ? "SnareBolt" : "SpellBolt";
        go.transform.position = from;
        go.transform.localScale = Vector3.one * projectileScale;
        var r = go.GetComponent<Renderer>();
        if (r != null)
            r.material = ArtLibrary.LitMaterial(color, smoothness: 0.2f);
        // Without a collider, hits depend on the hitRadius given to SpellProjectile rather than on
        // physics contacts.
        Destroy(go.GetComponent<Collider>());
        SpellVfx.AttachTrail(go, color);

        var proj = go.AddComponent<SpellProjectile>();
        proj.InitHoming(gameObject, locked, speed, damage, lifetime, hitRadius, snareFactor, snareDuration);
    }

    private void ShowHint(string msg)
    {
        _castHint = msg;
        // Each new hint replaces the last and shows for 1.15 s from the moment it is set.
        _castHintUntil = Time.time + 1.15f;
    }

    private void OnGUI()
    {
        // Hints draw with the canvas HUD too, which has no place for them; the rest of this IMGUI
        // drawing is a fallback that is skipped whenever the canvas HUD is active.
        DrawHint();
        if (HudController.IsCanvasHudActive)
            return;

        if (_castKind != CastKind.None)
        {
            // The bar is 220 × 16 pixels, centred horizontally at 68% of the screen height, drawn
            // over a black frame 2 px larger on each side.
            float progress = CastProgress;
            float barWidth = 220f;
            float barHeight = 16f;
            float x = (Screen.width - barWidth) * 0.5f;
            float y = Screen.height * 0.68f;
            GUI.color = new Color(0f, 0f, 0f, 0.7f);
            GUI.DrawTexture(new Rect(x - 2f, y - 2f, barWidth + 4f, barHeight + 4f), GuiUtil.White);
            GUI.color = _castKind == CastKind.Poly ? polyCastColor : new Color(0.2f, 0.6f, 1f, 1f);
            // The fill width is scaled by CastProgress, so 0.67 fills about 147 of 220 pixels.
            GUI.DrawTexture(new Rect(x, y, barWidth * progress, barHeight), GuiUtil.White);
            GUI.color = Color.white;
            var castStyle = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.UpperCenter, fontSize = 13, fontStyle = FontStyle.Bold };
            castStyle.normal.textColor = Color.white;
            GUI.Label(new Rect(x, y - 18f, barWidth, 18f), _castKind == CastKind.Poly ? "Polymorph" : "Frostbolt", castStyle);
        }

        var cc = GetComponent<CrowdControl>();
        // Polymorph takes precedence over root, so only one CC banner is drawn at a time.
        if (cc != null && cc.IsPolymorphed)
        {
            var polyStyle = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 22, fontStyle = FontStyle.Bold };
            polyStyle.normal.textColor = new Color(1f, 0.85f, 0.4f);
            GUI.Label(new Rect(0f, Screen.height * 0.4f, Screen.width, 40f), $"POLYMORPHED {cc.PolyTimeLeft:0.0}s", polyStyle);
        }
        else if (cc != null && cc.IsRooted)
        {
            var rootStyle = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 20, fontStyle = FontStyle.Bold };
            rootStyle.normal.textColor = new Color(0.5f, 0.9f, 1f);
            GUI.Label(new Rect(0f, Screen.height * 0.4f, Screen.width, 40f), $"ROOTED {cc.RootTimeLeft:0.0}s", rootStyle);
        }

        StatusUi.DrawAuras(new Rect(Screen.width * 0.5f - 160f, Screen.height - 120f, 320f, 18f), gameObject, false);
    }

    private void DrawHint()
    {
        // Hints are hidden while paused, but the cast bar, CC status and auras still draw.
        if (Time.timeScale <= 0f)
            return;

        // Hints are hidden once their time runs out or when no message has been set.
        if (Time.time > _castHintUntil || string.IsNullOrEmpty(_castHint))
            return;

        var hintStyle = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.UpperCenter, fontSize = 18, fontStyle = FontStyle.Bold };
        // Hints starting with these words are drawn in gold and all others in red; the match uses
        // only the start of the text, so any new message that begins with one of these words is
        // also shown in gold.
        bool positive = _castHint != null && (_castHint.StartsWith("Interrupted") || _castHint.StartsWith("Kicked")
            || _castHint.StartsWith("Trinket") || _castHint.StartsWith("Polymorph"));
        hintStyle.normal.textColor = positive ? new Color(1f, 0.85f, 0.3f, 1f) : new Color(1f, 0.35f, 0.3f, 1f);
        GUI.Label(new Rect(0f, Screen.height * 0.16f, Screen.width, 40f), _castHint, hintStyle);
    }
}
