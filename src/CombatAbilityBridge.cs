/*
 * Sits on the player object and turns ability ids or key actions into calls on whichever class
 * combat component is enabled. It also reads back cost, cooldown, global cooldown, resource and
 * cast state for the action bar. Cache re-fetches sibling components at the top of most entry
 * points, so the bridge follows components being enabled or swapped at runtime. Activation
 * resolves the catalog definition and gates it on class and combat state. It handles the
 * auto-attack and wand toggles itself and otherwise dispatches by the loadout's current class.
 * GetVisual merges school locks, cooldowns, the GCD and resource checks into one SlotVisual.
 */
using UnityEngine;

/// <summary>Adapter between ActionBarHud and DpsCombat/MeleeCombat/HealerCombat.</summary>
public class CombatAbilityBridge : MonoBehaviour
{
    /// <summary>
    /// Per-slot HUD snapshot built by GetVisual. Both durations are kept at 0.01 or more, so any
    /// remaining/duration ratio stays finite.
    /// </summary>
    public struct SlotVisual
    {
        public float cdRemaining;
        public float cdDuration;
        public float gcdRemaining;
        public float gcdDuration;
        /// <summary>
        /// False when the slot cannot fire now: unknown id, locked school, cooldown, not enough
        /// resource, no wand shot, or wrong combat state. onGcd does not clear it.
        /// </summary>
        public bool usable;
        public bool oom;
        public bool schoolLocked;
        public bool onGcd;
    }

    /// <summary>
    /// Class controllers. Costs, cooldowns and the GCD come from the first enabled one, checked in
    /// the order dps, melee, healer.
    /// </summary>
    private DpsCombat _dps;
    private MeleeCombat _melee;
    private HealerCombat _healer;
    private AutoAttack _auto;
    private ManaResource _mana;
    private WarpathResource _warpath;
    private SchoolLock _locks;
    private ClassLoadout _loadout;

    private void Awake()
    {
        Cache();
    }

    /// <summary>
    /// Looks up every sibling component again on each call; a missing one leaves its field null,
    /// and the code below checks for null before use.
    /// </summary>
    private void Cache()
    {
        _dps = GetComponent<DpsCombat>();
        _melee = GetComponent<MeleeCombat>();
        _healer = GetComponent<HealerCombat>();
        _auto = GetComponent<AutoAttack>();
        _mana = GetComponent<ManaResource>();
        _warpath = GetComponent<WarpathResource>();
        _locks = GetComponent<SchoolLock>();
        _loadout = GetComponent<ClassLoadout>();
    }

    public float GetResourceCost(string abilityId)
    {
        Cache();
        AbilityDefinition def = AbilityCatalog.Get(abilityId);
        if (def == null) return 0f;

        // Casters (DPS/Healer) spend Mana; melee spends Warpath.
        return GetResourceCost(def.CombatAction);
    }

    /// <summary>
    /// Cost comes from the first enabled controller, and only for actions that controller lists.
    /// Trinkets, auto-attack, the wand and other classes' actions return 0, which HasResource
    /// treats as free.
    /// </summary>
    public float GetResourceCost(KeybindManager.Action action)
    {
        Cache();
        if (_dps != null && _dps.enabled)
        {
            switch (action)
            {
                case KeybindManager.Action.DpsBolt: return _dps.BoltManaCost;
                case KeybindManager.Action.DpsLance: return _dps.LanceManaCost;
                case KeybindManager.Action.DpsNova: return _dps.NovaManaCost;
                case KeybindManager.Action.DpsSnare: return _dps.SnareManaCost;
                case KeybindManager.Action.DpsKick: return _dps.InterruptManaCost;
                case KeybindManager.Action.DpsPoly: return _dps.PolyManaCost;
                default: return 0f;
            }
        }
        // Melee costs are read from properties named ManaCost, but HasResource checks them against
        // Warpath.
        if (_melee != null && _melee.enabled)
        {
            switch (action)
            {
                case KeybindManager.Action.MeleeStrike: return _melee.StrikeManaCost;
                case KeybindManager.Action.MeleeSlam: return _melee.SlamManaCost;
                case KeybindManager.Action.MeleeWhirl: return _melee.WhirlManaCost;
                case KeybindManager.Action.MeleeHamstring: return _melee.HamstringManaCost;
                case KeybindManager.Action.MeleeCharge: return _melee.ChargeManaCost;
                case KeybindManager.Action.MeleeKick: return _melee.KickManaCost;
                case KeybindManager.Action.MeleeStun: return _melee.StunManaCost;
                default: return 0f;
            }
        }
        if (_healer != null && _healer.enabled)
        {
            switch (action)
            {
                case KeybindManager.Action.HealFlash: return _healer.FlashHealManaCost;
                case KeybindManager.Action.HealStun: return _healer.StunManaCost;
                case KeybindManager.Action.HealRenew: return _healer.RenewManaCost;
                case KeybindManager.Action.HealCleanse: return _healer.CleanseManaCost;
                default: return 0f;
            }
        }
        return 0f;
    }

    public string GetResourceLabel()
    {
        Cache();
        // Follows the same rule as HasResource: an enabled melee controller means Warpath,
        // anything else Mana.
        return (_melee != null && _melee.enabled) ? "Warpath" : "Mana";
    }

    private bool HasResource(float cost)
    {
        // Costs at or below 0.01 count as free, so near-zero costs skip the resource lookup.
        if (cost <= 0.01f) return true;
        Cache();
        if (_melee != null && _melee.enabled)
        {
            if (_warpath == null) _warpath = GetComponent<WarpathResource>();
            // A missing resource component counts as having enough, so the slot is not marked out
            // of resource.
            return _warpath == null || _warpath.Has(cost);
        }
        if (_mana == null) _mana = GetComponent<ManaResource>();
        return _mana == null || _mana.Has(cost);
    }

    public bool TryActivate(string abilityId)
    {
        AbilityDefinition def = AbilityCatalog.Get(abilityId);
        if (def == null) return false;
        if (!IsAllowedForCurrentClass(def)) return false;
        if (!IsAllowedForCombatState(def)) return false;
        // Hands off to the action overload, which repeats the combat-state check because it can
        // also be called directly with an action and no id.
        return TryActivate(def.CombatAction);
    }

    public bool TryActivate(KeybindManager.Action action)
    {
        Cache();

        // The definition is found by action within the current class, so a direct action call
        // obeys the same combat-state rule as a slot activation.
        AbilityDefinition hudDef = FindDefForAction(action);
        if (hudDef != null && !IsAllowedForCombatState(hudDef))
            return false;
        // Utility abilities that aren't routed through a class combat script.
        if (action == KeybindManager.Action.AutoAttack)
        {
            // Returns true whether or not an AutoAttack component was found; the wand branch below
            // returns the component's result instead.
            _auto?.ToggleMelee();
            return true;
        }
        if (action == KeybindManager.Action.HealWand)
        {
            return _auto != null && _auto.TryToggleWand();
        }

        // Melee attacks run on the attack pulse, so the pulse is left running for them.
        bool meleePulseAction = _loadout != null && _loadout.CurrentClass == PlayerClass.Melee &&
            (action == KeybindManager.Action.MeleeStrike || action == KeybindManager.Action.MeleeSlam ||
             action == KeybindManager.Action.MeleeWhirl ||
             action == KeybindManager.Action.MeleeCharge || action == KeybindManager.Action.MeleeKick ||
             action == KeybindManager.Action.MeleeStun);
        // Outside Melee every action, and within Melee Hamstring and Trinket, stop a running
        // attack pulse and weapon swing before dispatch.
        if (!meleePulseAction)
        {
            GetComponent<UnitAnimDriver>()?.CancelAttackPulse();
            GetComponent<WeaponVisual>()?.CancelSwing();
        }

        // With a loadout, only the controller matching CurrentClass is tried; a disabled or
        // missing one returns false without falling through to another.
        if (_loadout != null)
        {
            switch (_loadout.CurrentClass)
            {
                case PlayerClass.Dps:
                    return _dps != null && _dps.enabled && _dps.TryActivateFromHud(action);
                case PlayerClass.Melee:
                    return _melee != null && _melee.enabled && _melee.TryActivateFromHud(action);
                case PlayerClass.Healer:
                    return _healer != null && _healer.enabled && _healer.TryActivateFromHud(action);
            }
        }

        // Reached with no loadout, or with a class outside the three cases; the first enabled
        // controller takes the action.
        if (_dps != null && _dps.enabled) return _dps.TryActivateFromHud(action);
        if (_melee != null && _melee.enabled) return _melee.TryActivateFromHud(action);
        if (_healer != null && _healer.enabled) return _healer.TryActivateFromHud(action);
        return false;
    }

    private bool IsAllowedForCurrentClass(AbilityDefinition def)
    {
        if (def == null) return false;
        Cache();
        // Without a ClassLoadout the player is treated as Dps, the same default FindDefForAction
        // uses.
        PlayerClass cls = _loadout != null ? _loadout.CurrentClass : PlayerClass.Dps;
        return AbilityCatalog.IsAvailableTo(def, cls);
    }

    private bool IsAllowedForCombatState(AbilityDefinition def)
    {
        // Null definitions pass, so actions with no catalog entry are not blocked here.
        if (def == null) return true;
        var presence = GetComponent<CombatPresence>();
        // A missing CombatPresence counts as out of combat. Every catalog entry as built uses
        // CombatUseMode.Always, so this passes for all of them.
        bool inCombat = presence != null && presence.InCombat;
        return def.IsAllowedInCombatState(inCombat);
    }

    private AbilityDefinition FindDefForAction(KeybindManager.Action action)
    {
        Cache();
        // First match by CombatAction wins. For AutoAttack that is melee_attack when the class is
        // playable, since ForClass drops auto_attack.
        foreach (var def in AbilityCatalog.ForClass(_loadout != null ? _loadout.CurrentClass : PlayerClass.Dps))
        {
            if (def.CombatAction == action) return def;
        }
        // Used when the class list has no match: AutoAttack maps to melee_attack, HealWand to
        // wand_shoot, and anything else to Get(null), which returns null.
        return AbilityCatalog.Get(action == KeybindManager.Action.AutoAttack ? "melee_attack"
            : action == KeybindManager.Action.HealWand ? "wand_shoot" : null);
    }

    public SlotVisual GetVisual(string abilityId)
    {
        Cache();
        // Starts usable with unit durations, so an ability with no cooldown data shows an empty
        // sweep and no zero divisor.
        var v = new SlotVisual { usable = true, cdRemaining = 0f, cdDuration = 1f, gcdRemaining = 0f, gcdDuration = 1f };

        AbilityDefinition def = AbilityCatalog.Get(abilityId);
        if (def == null)
        {
            v.usable = false;
            return v;
        }

        // School lock from interrupt
        if (_locks != null && def.School != SpellSchool.None && _locks.IsLocked(def.School))
        {
            v.schoolLocked = true;
            v.usable = false;
            v.cdRemaining = _locks.TimeLeft(def.School);
            // The lock shows as a full sweep because duration equals remaining. For actions the
            // active controller lists, FillCooldown below replaces these numbers with the
            // ability's own cooldown, while schoolLocked still keeps the slot unusable.
            v.cdDuration = Mathf.Max(0.01f, v.cdRemaining);
        }

        FillCooldown(def.CombatAction, ref v);

        // GCD from active controller
        if (_dps != null && _dps.enabled)
        {
            // The GCD is copied into every slot; onGcd is reported but does not change usable
            // here.
            v.onGcd = _dps.OnGcd;
            v.gcdRemaining = _dps.GcdRemaining;
            v.gcdDuration = Mathf.Max(0.01f, _dps.GlobalCooldown);
        }
        else if (_melee != null && _melee.enabled)
        {
            v.onGcd = _melee.OnGcd;
            v.gcdRemaining = _melee.GcdRemaining;
            v.gcdDuration = Mathf.Max(0.01f, _melee.GlobalCooldown);
        }
        else if (_healer != null && _healer.enabled)
        {
            v.onGcd = _healer.OnGcd;
            v.gcdRemaining = _healer.GcdRemaining;
            v.gcdDuration = Mathf.Max(0.01f, _healer.GlobalCooldown);
        }

        // Same first-enabled-controller cost as activation; if the resource falls short, the slot
        // is marked oom and unusable.
        float cost = GetResourceCost(def.CombatAction);
        if (cost > 0.01f && !HasResource(cost))
        {
            v.oom = true;
            v.usable = false;
        }

        // Cooldowns with 0.05s or less left count as ready, e.g. 0.04s remaining keeps the slot
        // usable while 0.06s does not.
        if (v.cdRemaining > 0.05f || v.schoolLocked)
            v.usable = false;

        // Wand only usable when the auto-attack component allows a wand shot
        if (def.CombatAction == KeybindManager.Action.HealWand)
        {
            // Wand readiness comes from AutoAttack.CanWandShoot; without an AutoAttack component
            // the wand slot is never usable.
            if (_auto == null || !_auto.CanWandShoot) v.usable = false;
        }

        if (!IsAllowedForCombatState(def))
            v.usable = false;

        return v;
    }

    /// <summary>
    /// Overwrites remaining and duration only when the first enabled controller lists the action.
    /// Otherwise the incoming values stay: the defaults or a school lock's timer.
    /// </summary>
    private void FillCooldown(KeybindManager.Action action, ref SlotVisual v)
    {
        if (_dps != null && _dps.enabled)
        {
            switch (action)
            {
                case KeybindManager.Action.DpsBolt: v.cdRemaining = _dps.BoltCooldownRemaining; v.cdDuration = _dps.BoltCooldown; break;
                case KeybindManager.Action.DpsLance: v.cdRemaining = _dps.LanceCooldownRemaining; v.cdDuration = _dps.LanceCooldown; break;
                case KeybindManager.Action.DpsNova: v.cdRemaining = _dps.NovaCooldownRemaining; v.cdDuration = _dps.NovaCooldown; break;
                case KeybindManager.Action.DpsSnare: v.cdRemaining = _dps.SnareCooldownRemaining; v.cdDuration = _dps.SnareCooldown; break;
                case KeybindManager.Action.DpsKick: v.cdRemaining = _dps.InterruptCooldownRemaining; v.cdDuration = _dps.InterruptCooldown; break;
                case KeybindManager.Action.DpsPoly: v.cdRemaining = _dps.PolyCooldownRemaining; v.cdDuration = _dps.PolyCooldown; break;
                case KeybindManager.Action.DpsTrinket: v.cdRemaining = _dps.TrinketCooldownRemaining; v.cdDuration = _dps.TrinketCooldown; break;
            }
        }
        else if (_melee != null && _melee.enabled)
        {
            switch (action)
            {
                case KeybindManager.Action.MeleeStrike: v.cdRemaining = _melee.StrikeCooldownRemaining; v.cdDuration = _melee.StrikeCooldown; break;
                case KeybindManager.Action.MeleeSlam: v.cdRemaining = _melee.SlamCooldownRemaining; v.cdDuration = _melee.SlamCooldown; break;
                case KeybindManager.Action.MeleeWhirl: v.cdRemaining = _melee.WhirlCooldownRemaining; v.cdDuration = _melee.WhirlCooldown; break;
                case KeybindManager.Action.MeleeHamstring: v.cdRemaining = _melee.HamstringCooldownRemaining; v.cdDuration = _melee.HamstringCooldown; break;
                case KeybindManager.Action.MeleeCharge: v.cdRemaining = _melee.ChargeCooldownRemaining; v.cdDuration = _melee.ChargeCooldown; break;
                case KeybindManager.Action.MeleeKick: v.cdRemaining = _melee.KickCooldownRemaining; v.cdDuration = _melee.KickCooldown; break;
                case KeybindManager.Action.MeleeStun: v.cdRemaining = _melee.StunCooldownRemaining; v.cdDuration = _melee.StunCooldown; break;
                case KeybindManager.Action.MeleeTrinket: v.cdRemaining = _melee.TrinketCooldownRemaining; v.cdDuration = _melee.TrinketCooldown; break;
            }
        }
        else if (_healer != null && _healer.enabled)
        {
            switch (action)
            {
                // Flash Heal reads the controller's Heal cooldown pair.
                case KeybindManager.Action.HealFlash: v.cdRemaining = _healer.HealCooldownRemaining; v.cdDuration = _healer.HealCooldown; break;
                case KeybindManager.Action.HealStun: v.cdRemaining = _healer.StunCooldownRemaining; v.cdDuration = _healer.StunCooldown; break;
                case KeybindManager.Action.HealRenew: v.cdRemaining = _healer.RenewCooldownRemaining; v.cdDuration = _healer.RenewCooldown; break;
                case KeybindManager.Action.HealCleanse: v.cdRemaining = _healer.CleanseCooldownRemaining; v.cdDuration = _healer.CleanseCooldown; break;
                case KeybindManager.Action.HealTrinket: v.cdRemaining = _healer.TrinketCooldownRemaining; v.cdDuration = _healer.TrinketCooldown; break;
            }
        }

        // Floors duration at 0.01 so a zero cooldown setting still gives a positive divisor.
        v.cdDuration = Mathf.Max(0.01f, v.cdDuration);
    }

    /// <summary>
    /// Only DPS and healer controllers are asked; melee never reports a cast here, and DPS wins if
    /// both are enabled and casting.
    /// </summary>
    public bool IsCasting
    {
        get
        {
            Cache();
            if (_dps != null && _dps.enabled && _dps.IsCasting) return true;
            if (_healer != null && _healer.enabled && _healer.IsCasting) return true;
            return false;
        }
    }

    public float CastProgress
    {
        get
        {
            Cache();
            // Progress comes from the same controller IsCasting would pick, and is 0 when neither
            // casts.
            if (_dps != null && _dps.enabled && _dps.IsCasting) return _dps.CastProgress;
            if (_healer != null && _healer.enabled && _healer.IsCasting) return _healer.CastProgress;
            return 0f;
        }
    }

    public string CastLabel
    {
        get
        {
            Cache();
            // The label tells a DPS cast from a healer cast and is empty when neither is casting.
            if (_dps != null && _dps.enabled && _dps.IsCasting) return "Casting";
            if (_healer != null && _healer.enabled && _healer.IsCasting) return "Healing";
            return "";
        }
    }
}
