/*
 * Runs the warrior's ability bar on the local player: Update and TryActivateFromHud route a key or
 * HUD press to one Cast method when that ability's own cooldown has expired. Most casts then pass
 * through the same gates in order: the global cooldown, a target check (current target, hostility,
 * range plus CombatRanges.MeleeSlop, line of sight), and then a Warpath spend. They start the
 * global and per-ability timers, apply damage or crowd control and post a short OnGUI hint.
 * Per-ability timers hold absolute Time.time deadlines. Charge moves the player through a
 * coroutine that turns off normal movement until the dash ends.
 */
using FishNet.Object;
using UnityEngine;

/// <summary>
/// Warrior abilities: Strike (Q), Slam (1), Whirlwind (2), Hamstring (E), Charge (C), Pommel Bash (R), Stun (F), Trinket (T).
/// Targeted abilities spend nothing without a valid target in range and line of sight.
/// </summary>
public class MeleeCombat : MonoBehaviour
{
    [Header("Strike (Q)")]
    [SerializeField] private float strikeDamage = 22f;
    /// <summary>
    /// Zero means Strike is gated only by the global cooldown.
    /// </summary>
    [SerializeField] private float strikeCooldown = 0f;
    [SerializeField] private float strikeManaCost = 0f;
    [SerializeField] private float strikeRange = 5f;

    [Header("Slam (1)")]
    [SerializeField] private float slamDamage = 38f;
    [SerializeField] private float slamCooldown = 6f;
    [SerializeField] private float slamManaCost = 10f;
    [SerializeField] private float slamRange = 5f;

    [Header("Whirlwind (2)")]
    [SerializeField] private float whirlDamage = 18f;
    [SerializeField] private float whirlRadius = 5f;
    [SerializeField] private float whirlCooldown = 10f;
    [SerializeField] private float whirlManaCost = 15f;

    [Header("Hamstring (E)")]
    [SerializeField] private float hamstringFactor = 0.5f;
    [SerializeField] private float hamstringDuration = 8f;
    /// <summary>
    /// Compared against Random.value, so 0.1 roots on roughly one Hamstring in ten.
    /// </summary>
    [SerializeField] private float hamstringRootChance = 0.1f;
    [SerializeField] private float hamstringRootDuration = 5f;
    [SerializeField] private float hamstringCooldown = 8f;
    [SerializeField] private float hamstringManaCost = 8f;
    [SerializeField] private float hamstringRange = 5f;

    [Header("Charge (C)")]
    [SerializeField] private float chargeRange = 20f;
    /// <summary>
    /// Charge needs a distance between this minimum and chargeRange plus melee slop, e.g. 8 to 20
    /// plus slop with the defaults.
    /// </summary>
    [SerializeField] private float chargeMinRange = 8f;
    [SerializeField] private float chargeCooldown = 15f;
    [SerializeField] private float chargeManaCost = 10f;
    [SerializeField] private float chargeDamage = 14f;
    /// <summary>
    /// Units per second; at 60 fps one frame moves 0.6 units.
    /// </summary>
    [SerializeField] private float chargeDashSpeed = 36f;

    [Header("Kick (R)")]
    [SerializeField] private float kickRange = 5f;
    [SerializeField] private float kickCooldown = 15f;
    [SerializeField] private float kickManaCost = 5f;
    /// <summary>
    /// Used both as the interrupt length passed to the target AI and as the SchoolLock duration.
    /// </summary>
    [SerializeField] private float schoolLockDuration = 4f;

    [Header("Stun (F)")]
    [SerializeField] private float stunDuration = 3f;
    [SerializeField] private float stunCooldown = 30f;
    [SerializeField] private float stunManaCost = 12f;
    [SerializeField] private float stunRange = 5f;

    [Header("Trinket (T)")]
    [SerializeField] private float trinketCooldown = 120f;

    [Header("Shared")]
    [SerializeField] private float globalCooldown = 1.5f;
    /// <summary>
    /// Height passed to LineOfSight.HasLOS for every targeted line-of-sight check here.
    /// </summary>
    [SerializeField] private float eyeHeight = 1.4f;
    [SerializeField] private TargetingSystem targeting;
    [SerializeField] private WarpathResource warpath;

    /// <summary>
    /// Absolute Time.time values at which each ability can be used again; zero at start means every
    /// ability is ready.
    /// </summary>
    private float _nextStrike, _nextSlam, _nextWhirl, _nextHam, _nextCharge, _nextKick, _nextStun, _nextTrinket;
    private float _gcdUntil;
    /// <summary>
    /// Time after which OnGUI stops drawing _hint.
    /// </summary>
    private float _hintUntil;
    private string _hint;
    /// <summary>
    /// True while ChargeRoutine runs; it stops a second Charge from starting mid-dash.
    /// </summary>
    private bool _charging;

    public float StrikeCooldownRemaining => Mathf.Max(0f, _nextStrike - Time.time);
    public float SlamCooldownRemaining => Mathf.Max(0f, _nextSlam - Time.time);
    public float WhirlCooldownRemaining => Mathf.Max(0f, _nextWhirl - Time.time);
    public float HamstringCooldownRemaining => Mathf.Max(0f, _nextHam - Time.time);
    public float ChargeCooldownRemaining => Mathf.Max(0f, _nextCharge - Time.time);
    public float KickCooldownRemaining => Mathf.Max(0f, _nextKick - Time.time);
    public float StunCooldownRemaining => Mathf.Max(0f, _nextStun - Time.time);
    public float TrinketCooldownRemaining => Mathf.Max(0f, _nextTrinket - Time.time);
    public float GcdRemaining => Mathf.Max(0f, _gcdUntil - Time.time);

    /// <summary>
    /// Clamped to at least 0.01 while the field defaults to 0; the Strike timer itself still uses
    /// the raw field.
    /// </summary>
    public float StrikeCooldown => Mathf.Max(0.01f, strikeCooldown);
    public float SlamCooldown => slamCooldown;
    public float WhirlCooldown => whirlCooldown;
    public float HamstringCooldown => hamstringCooldown;
    public float ChargeCooldown => chargeCooldown;
    public float KickCooldown => kickCooldown;
    public float StunCooldown => stunCooldown;
    public float TrinketCooldown => trinketCooldown;
    public float GlobalCooldown => globalCooldown;
    public float StrikeManaCost => strikeManaCost;
    public float SlamManaCost => slamManaCost;
    public float WhirlManaCost => whirlManaCost;
    public float HamstringManaCost => hamstringManaCost;
    public float ChargeManaCost => chargeManaCost;
    public float KickManaCost => kickManaCost;
    public float StunManaCost => stunManaCost;

    /// <summary>
    /// _gcdUntil is set by TriggerGcd only, so Kick and Trinket neither start nor are checked
    /// against the global cooldown.
    /// </summary>
    public bool OnGcd => Time.time < _gcdUntil;
    public bool TrinketReady => Time.time >= _nextTrinket;
    public bool IsCharging => _charging;

    private void Awake()
    {
        // Fields left empty in the inspector fall back to components on the same GameObject.
        if (targeting == null)
        {
            targeting = GetComponent<TargetingSystem>();
        }

        if (warpath == null)
        {
            warpath = GetComponent<WarpathResource>();
        }
    }

    private void Update()
    {
        // Input is ignored while paused, crowd-controlled, while the options menu listens for a
        // key, or while the HUD owns the ability hotkeys.
        if (!enabled || Time.timeScale <= 0f)
        {
            return;
        }

        // Without a CrowdControl component the player counts as free to act.
        CrowdControl cc = GetComponent<CrowdControl>();
        if (cc != null && !cc.CanAct)
        {
            return;
        }

        if (OptionsMenu.Instance != null && OptionsMenu.Instance.IsListening)
        {
            return;
        }

        if (HudController.OwnsAbilityHotkeys)
        {
            return;
        }

        // Q — Strike
        if (KeybindManager.Pressed(KeybindManager.Action.MeleeStrike) && Time.time >= _nextStrike)
        {
            // Each key is checked on its own, so several presses in one frame can each reach a
            // Cast call; after the first one starts the global cooldown, the others stop at
            // BlockedByGcd.
            CastStrike();
        }

        // 1 — Slam
        if (KeybindManager.Pressed(KeybindManager.Action.MeleeSlam) && Time.time >= _nextSlam)
        {
            CastSlam();
        }

        // 2 — Whirlwind
        if (KeybindManager.Pressed(KeybindManager.Action.MeleeWhirl) && Time.time >= _nextWhirl)
        {
            CastWhirlwind();
        }

        // E — Hamstring
        if (KeybindManager.Pressed(KeybindManager.Action.MeleeHamstring) && Time.time >= _nextHam)
        {
            CastHamstring();
        }

        // C — Charge
        if (KeybindManager.Pressed(KeybindManager.Action.MeleeCharge) && Time.time >= _nextCharge)
        {
            CastCharge();
        }

        // R — Pommel Bash (kick)
        if (KeybindManager.Pressed(KeybindManager.Action.MeleeKick) && Time.time >= _nextKick)
        {
            CastKick();
        }

        // F — Stun
        if (KeybindManager.Pressed(KeybindManager.Action.MeleeStun) && Time.time >= _nextStun)
        {
            CastStun();
        }

        // T — Trinket
        if (KeybindManager.Pressed(KeybindManager.Action.MeleeTrinket) && Time.time >= _nextTrinket)
        {
            UseTrinket();
        }
    }

    /// <summary>Bottom-bar tap — same checks as pressing the key.</summary>
    public bool TryActivateFromHud(KeybindManager.Action action)
    {
        // Checks pause and crowd control like Update does, but not the options-menu or HUD-hotkey
        // gates; it returns true once the cooldown allows a cast, even if the cast then fails a
        // target or Warpath check.
        if (!enabled || Time.timeScale <= 0f) return false;
        CrowdControl cc = GetComponent<CrowdControl>();
        if (cc != null && !cc.CanAct) return false;

        switch (action)
        {
            case KeybindManager.Action.MeleeStrike:
                if (Time.time < _nextStrike) return false;
                CastStrike();
                return true;
            case KeybindManager.Action.MeleeSlam:
                if (Time.time < _nextSlam) return false;
                CastSlam();
                return true;
            case KeybindManager.Action.MeleeWhirl:
                if (Time.time < _nextWhirl) return false;
                CastWhirlwind();
                return true;
            case KeybindManager.Action.MeleeHamstring:
                if (Time.time < _nextHam) return false;
                CastHamstring();
                return true;
            case KeybindManager.Action.MeleeCharge:
                if (Time.time < _nextCharge) return false;
                CastCharge();
                return true;
            case KeybindManager.Action.MeleeKick:
                if (Time.time < _nextKick) return false;
                CastKick();
                return true;
            case KeybindManager.Action.MeleeStun:
                if (Time.time < _nextStun) return false;
                CastStun();
                return true;
            case KeybindManager.Action.MeleeTrinket:
                if (Time.time < _nextTrinket) return false;
                UseTrinket();
                return true;
            default:
                return false;
        }
    }

    private void OnGUI()
    {
        // The hint is drawn only until _hintUntil, which ShowHint sets 1.15 seconds ahead.
        if (!enabled || Time.timeScale <= 0f || string.IsNullOrEmpty(_hint) || Time.time > _hintUntil)
        {
            return;
        }

        GUIStyle style = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.MiddleCenter,
            fontSize = 16,
            fontStyle = FontStyle.Bold,
        };
        style.normal.textColor = new Color(1f, 0.85f, 0.4f);
        // The label spans the screen width at 18% of its height, e.g. y = 194.4 on a 1080-pixel
        // screen.
        GUI.Label(new Rect(0f, Screen.height * 0.18f, Screen.width, 28f), _hint, style);
    }

    private void TriggerGcd()
    {
        _gcdUntil = Time.time + globalCooldown;
        AutoAttack aa = GetComponent<AutoAttack>();
        // Tells AutoAttack that a combat ability began.
        aa?.OnCombatAbilityStarted(true);
    }

    private void PulseWeaponAttack()
    {
        WeaponKind kind = WeaponKind.None;
        Equipment eq = GetComponent<Equipment>();
        ItemDef main = eq != null ? eq.MainHand : null;
        // With no main hand, no weapon kind or a wand, the pulse plays with WeaponKind.None.
        if (main != null && main.weaponKind != WeaponKind.None && main.weaponKind != WeaponKind.Wand)
        {
            kind = main.weaponKind;
        }

        GetComponent<UnitAnimDriver>()?.PlayAttackPulse(kind);
    }

    private bool BlockedByGcd()
    {
        if (!OnGcd)
        {
            return false;
        }

        ShowHint("Global cooldown…");
        return true;
    }

    private void CastStrike()
    {
        if (BlockedByGcd())
        {
            return;
        }

        // Because of short-circuiting, Warpath is spent only after the target passes every check.
        if (!TryMeleeTarget(strikeRange, out Health target) || !SpendWarpath(strikeManaCost))
        {
            return;
        }

        TriggerGcd();
        // Strike's own timer; with strikeCooldown 0 only the 1.5 s global cooldown spaces out
        // repeat Strikes.
        _nextStrike = Time.time + strikeCooldown;
        PulseWeaponAttack();
        target.TakeDamage(strikeDamage, gameObject);
        SpellVfx.Burst(target.transform.position + Vector3.up * 1.1f, new Color(0.9f, 0.55f, 0.25f), 5, 0.25f);
        // Strike also switches auto-attack on against the target.
        GetComponent<AutoAttack>()?.EnableAttack();
    }

    private void CastSlam()
    {
        if (BlockedByGcd())
        {
            return;
        }

        if (!TryMeleeTarget(slamRange, out Health target) || !SpendWarpath(slamManaCost))
        {
            return;
        }

        TriggerGcd();
        _nextSlam = Time.time + slamCooldown;
        PulseWeaponAttack();
        target.TakeDamage(slamDamage, gameObject);
        SpellVfx.Burst(target.transform.position + Vector3.up * 1.2f, new Color(1f, 0.35f, 0.2f), 8, 0.35f);
    }

    private void CastWhirlwind()
    {
        if (BlockedByGcd())
        {
            return;
        }

        // Whirlwind needs no target, so it spends Warpath and starts its cooldowns even when
        // nothing is in reach.
        if (!SpendWarpath(whirlManaCost))
        {
            return;
        }

        TriggerGcd();
        _nextWhirl = Time.time + whirlCooldown;
        PulseWeaponAttack();
        int hits = 0;
        // Only active Health components are found; whirlwind does no line-of-sight check.
        Health[] all = FindObjectsByType<Health>(FindObjectsSortMode.None);
        for (int i = 0; i < all.Length; i++)
        {
            Health h = all[i];
            if (h == null || h.IsDead || h.gameObject == gameObject)
            {
                continue;
            }

            if (!TargetingSystem.IsHostileTo(gameObject, h))
            {
                continue;
            }

            // Distance is 3D from this transform, so height differences count against the 5-unit
            // radius.
            if (Vector3.Distance(transform.position, h.transform.position) > whirlRadius)
            {
                continue;
            }

            h.TakeDamage(whirlDamage, gameObject);
            hits++;
        }

        SpellVfx.Burst(transform.position + Vector3.up * 1f, new Color(0.85f, 0.75f, 0.35f), 12, 0.45f);
        ShowHint(hits > 0 ? $"Whirlwind hit {hits}" : "Whirlwind — no targets");
    }

    private void CastHamstring()
    {
        if (BlockedByGcd())
        {
            return;
        }

        if (!TryMeleeTarget(hamstringRange, out Health target) || !SpendWarpath(hamstringManaCost))
        {
            return;
        }

        TriggerGcd();
        _nextHam = Time.time + hamstringCooldown;
        PulseWeaponAttack();
        // A CrowdControl component is added to the target if it has none, so the snare always has
        // a component to land on.
        CrowdControl cc = target.TryGetComponent(out CrowdControl c) ? c : target.gameObject.AddComponent<CrowdControl>();
        cc.ApplySnare(hamstringFactor, hamstringDuration);
        string rootLine = "Hamstring — 50% slow";
        // The root roll happens only after the snare; TryApplyRoot returning false is shown as
        // root diminishing returns.
        if (Random.value < hamstringRootChance)
        {
            if (cc.TryApplyRoot(hamstringRootDuration))
                rootLine = "Hamstring — ROOT!";
            else
                rootLine = "Hamstring — root DR";
        }
        // Hamstring does no damage, so this call is how it marks the two as hostile.
        CombatPresence.HostileBetween(gameObject, target.gameObject);
        SpellVfx.Burst(target.transform.position + Vector3.up * 0.6f, new Color(0.55f, 0.85f, 0.4f), 4, 0.25f);
        ShowHint(rootLine);
    }

    private void CastCharge()
    {
        // Checked before the global cooldown so a Charge press during the dash shows no hint.
        if (_charging)
        {
            return;
        }

        if (BlockedByGcd())
        {
            return;
        }

        Health target = targeting != null ? targeting.CurrentTarget : null;
        if (target == null || target.IsDead || !TargetingSystem.IsHostileTo(gameObject, target))
        {
            ShowHint("Need a hostile target.");
            return;
        }

        float dist = Vector3.Distance(transform.position, target.transform.position);
        // Only the upper bound gets melee slop; the minimum range has none.
        if (dist > chargeRange + CombatRanges.MeleeSlop)
        {
            ShowHint("Out of range.");
            return;
        }

        if (dist < chargeMinRange)
        {
            ShowHint("Too close to Charge.");
            return;
        }

        if (!LineOfSight.HasLOS(transform, target.transform, eyeHeight, 0.9f))
        {
            ShowHint("Target not in line of sight.");
            return;
        }

        if (!SpendWarpath(chargeManaCost))
        {
            return;
        }

        TriggerGcd();
        _nextCharge = Time.time + chargeCooldown;
        // Warpath and both cooldowns are already committed before the dash starts.
        StartCoroutine(ChargeRoutine(target));
    }

    private System.Collections.IEnumerator ChargeRoutine(Health target)
    {
        _charging = true;
        PulseWeaponAttack();
        NetworkPlayerMotor motor = GetComponent<NetworkPlayerMotor>();
        PlayerMove pm = GetComponent<PlayerMove>();
        // The previous enabled states are saved so that movement scripts that were already off
        // stay off after the dash.
        bool motorWas = motor != null && motor.enabled;
        bool pmWas = pm != null && pm.enabled;
        if (motor != null)
        {
            motor.enabled = false;
        }

        if (pm != null)
        {
            pm.enabled = false;
        }

        CharacterController cc = GetComponent<CharacterController>();
        // The dash lasts at most 1.1 seconds, about 39.6 units at 36 units per second, enough for
        // the full 20-unit range.
        float timeout = Time.time + 1.1f;
        while (target != null && !target.IsDead && Time.time < timeout)
        {
            Vector3 to = target.transform.position - transform.position;
            to.y = 0f;
            // Distance is measured on the horizontal plane; the dash stops once it is within 4.65
            // units.
            if (to.magnitude <= 4.65f)
            {
                break;
            }

            if (to.sqrMagnitude > 0.001f)
            {
                transform.rotation = Quaternion.LookRotation(to.normalized, Vector3.up);
            }

            // Moves through the CharacterController when one is enabled, so collisions apply;
            // otherwise the transform is moved directly.
            Vector3 step = to.normalized * (chargeDashSpeed * Time.deltaTime);
            if (cc != null && cc.enabled)
            {
                cc.Move(step);
            }
            else
            {
                transform.position += step;
            }

            yield return null;
        }

        // Damage lands whenever the target is still alive, whether the dash arrived or timed out.
        if (target != null && !target.IsDead)
        {
            target.TakeDamage(chargeDamage, gameObject);
            CombatPresence.HostileBetween(gameObject, target.gameObject);
            SpellVfx.Burst(target.transform.position + Vector3.up * 1f, new Color(0.95f, 0.55f, 0.2f), 8, 0.35f);
            ShowHint("Charge!");
            GetComponent<AutoAttack>()?.EnableAttack();
        }

        // Movement is restored only if the loop finished; if this object is disabled mid-dash the
        // coroutine stops before reaching here.
        if (motor != null)
        {
            motor.enabled = motorWas;
        }

        if (pm != null)
        {
            pm.enabled = pmWas;
        }

        _charging = false;
    }

    private void CastKick()
    {
        // Kick checks neither the global cooldown nor hostility; it only needs a living target in
        // range and in sight.
        Health target = targeting != null ? targeting.CurrentTarget : null;
        if (target == null || target.IsDead)
        {
            ShowHint("You have no target.");
            return;
        }

        if (Vector3.Distance(transform.position, target.transform.position) > kickRange)
        {
            ShowHint("Out of range.");
            return;
        }

        if (!LineOfSight.HasLOS(transform, target.transform, eyeHeight, 0.9f))
        {
            ShowHint("Target not in line of sight.");
            return;
        }

        if (!SpendWarpath(kickManaCost))
        {
            return;
        }

        // The cooldown and Warpath are committed before the interrupt attempt, so a missed Kick
        // still costs both.
        _nextKick = Time.time + kickCooldown;
        SpellSchool school = SpellSchool.None;
        bool ok = false;
        EnemyAI ai = target.GetComponent<EnemyAI>();
        HealerAI healer = target.GetComponent<HealerAI>();
        // An EnemyAI cast maps to the Arcane school and a HealerAI cast to Holy; a target with
        // neither casting leaves ok false.
        if (ai != null && ai.IsCasting)
        {
            school = SpellSchool.Arcane;
            ok = ai.TryInterrupt(schoolLockDuration);
        }
        else if (healer != null && healer.IsCasting)
        {
            school = SpellSchool.Holy;
            ok = healer.TryInterrupt(schoolLockDuration);
        }

        if (!ok)
        {
            ShowHint("Kick missed.");
            return;
        }

        // The locked school is added on top of the interrupt, using the same duration.
        SchoolLock schools = target.TryGetComponent(out SchoolLock sl) ? sl : target.gameObject.AddComponent<SchoolLock>();
        schools.LockSchool(school, schoolLockDuration);
        CombatPresence.HostileBetween(gameObject, target.gameObject);
        PulseWeaponAttack();
        ShowHint($"Interrupted! {school} locked {schoolLockDuration:0.#}s");
    }

    private void CastStun()
    {
        if (BlockedByGcd())
        {
            return;
        }

        if (!TryMeleeTarget(stunRange, out Health target) || !SpendWarpath(stunManaCost))
        {
            return;
        }

        CrowdControl cc = target.TryGetComponent(out CrowdControl c) ? c : target.gameObject.AddComponent<CrowdControl>();
        // Warpath has already been spent here, but when diminishing returns block the stun no
        // cooldown is started.
        if (!cc.TryApplyStun(stunDuration))
        {
            ShowHint("Target immune to stun (DR).");
            return;
        }

        TriggerGcd();
        _nextStun = Time.time + stunCooldown;
        PulseWeaponAttack();
        CombatPresence.HostileBetween(gameObject, target.gameObject);
        SpellVfx.Burst(target.transform.position + Vector3.up * 1.2f, new Color(1f, 0.9f, 0.3f), 7, 0.3f);
        ShowHint("Stunned!");
    }

    private void UseTrinket()
    {
        CrowdControl cc = GetComponent<CrowdControl>();
        // The trinket works only while hard crowd control is active, and a refused use does not
        // start its cooldown.
        if (cc == null || !cc.IsHardCCd)
        {
            ShowHint("Trinket: not crowd controlled.");
            return;
        }

        cc.BreakHardCc();
        _nextTrinket = Time.time + trinketCooldown;
        ShowHint("Trinket used!");
    }

    private bool TryMeleeTarget(float range, out Health target)
    {
        // On every false return, target may still hold the current target and must not be used by
        // the caller.
        target = targeting != null ? targeting.CurrentTarget : null;
        if (target == null || target.IsDead)
        {
            ShowHint("You have no target.");
            return false;
        }

        if (!TargetingSystem.IsHostileTo(gameObject, target))
        {
            ShowHint("Must target an enemy.");
            return false;
        }

        // Range is 3D distance plus CombatRanges.MeleeSlop, e.g. 5 plus slop for Strike.
        if (Vector3.Distance(transform.position, target.transform.position) > range + CombatRanges.MeleeSlop)
        {
            ShowHint("Out of range.");
            return false;
        }

        if (!LineOfSight.HasLOS(transform, target.transform, eyeHeight, 0.9f))
        {
            ShowHint("Target not in line of sight.");
            return false;
        }

        return true;
    }

    private bool SpendWarpath(float cost)
    {
        // Zero or negative costs always succeed without touching the resource.
        if (cost <= 0f)
        {
            return true;
        }

        // Looked up again here in case the component was added after Awake.
        if (warpath == null)
        {
            warpath = GetComponent<WarpathResource>();
        }

        // With no WarpathResource at all, abilities cost nothing and always proceed.
        if (warpath != null && !warpath.TrySpend(cost))
        {
            ShowHint("Not enough Warpath.");
            return false;
        }

        return true;
    }

    private void ShowHint(string msg)
    {
        _hint = msg;
        // Each new hint replaces the previous one and restarts its 1.15-second display.
        _hintUntil = Time.time + 1.15f;
    }
}
