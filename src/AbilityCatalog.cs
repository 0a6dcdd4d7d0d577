/*
 * Builds a fixed list of ability definitions once, on demand, and answers lookups against it by
 * id, by class and for default bar layouts. The list covers three player classes plus shared
 * auto-attack and wand entries. Every public reader calls Ensure first, so the first access fills
 * both the list and the id dictionary, and later calls reuse them. IsAvailableTo holds the class
 * rules; ForClass uses it, and so can outside callers deciding what a class may place. Get and
 * MigrateAbilityId still resolve auto_attack, which ForClass leaves out.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Static registry of every ability the action bar can place.</summary>
public static class AbilityCatalog
{
    /// <summary>
    /// Catalog in insertion order. It stays null until Ensure runs, and that null is the only thing
    /// Ensure checks to decide whether to build.
    /// </summary>
    private static List<AbilityDefinition> _all;
    /// <summary>
    /// Id-to-definition index built from _all. Because it assigns through the indexer, a duplicate
    /// id would keep the later entry.
    /// </summary>
    private static Dictionary<string, AbilityDefinition> _byId;

    /// <summary>
    /// Exposes the shared list itself as a read-only view. Its order is the order Ensure adds
    /// entries, and that order also fixes the order of ForClass results.
    /// </summary>
    public static IReadOnlyList<AbilityDefinition> All
    {
        get { Ensure(); return _all; }
    }

    /// <summary>
    /// The first call constructs all 23 definitions, and each constructor also fetches or draws its
    /// icon sprite, so the texture work happens on first access; every later call returns at once.
    /// </summary>
    public static void Ensure()
    {
        if (_all != null) return;
        var list = new List<AbilityDefinition>();
        // ── Ranged caster (DPS) — frost / arcane pressure + utility
        list.Add(Def("dps_bolt", "Frostbolt", "FB", PlayerClass.Dps, KeybindManager.Action.DpsBolt,
            SpellSchool.Frost, new Color(0.35f, 0.7f, 1f), CombatUseMode.Always,
            "1.5s cast. Frost damage to your target."));
        list.Add(Def("dps_lance", "Ice Lance", "IL", PlayerClass.Dps, KeybindManager.Action.DpsLance,
            SpellSchool.Frost, new Color(0.55f, 0.85f, 1f), CombatUseMode.Always,
            "Instant frost bolt. Deals 5x damage to rooted targets."));
        list.Add(Def("dps_nova", "Frost Nova", "FN", PlayerClass.Dps, KeybindManager.Action.DpsNova,
            SpellSchool.Frost, new Color(0.4f, 0.75f, 0.95f), CombatUseMode.Always,
            "Instant. Roots nearby enemies and deals light frost damage."));
        list.Add(Def("dps_snare", "Frost Snare", "SN", PlayerClass.Dps, KeybindManager.Action.DpsSnare,
            SpellSchool.Frost, new Color(0.5f, 0.8f, 1f), CombatUseMode.Always,
            "Instant. Snare projectile — slows the target (no DR)."));
        list.Add(Def("dps_kick", "Counterspell", "CS", PlayerClass.Dps, KeybindManager.Action.DpsKick,
            SpellSchool.Arcane, new Color(0.75f, 0.55f, 1f), CombatUseMode.Always,
            "Interrupt an enemy cast and lock that school briefly."));
        list.Add(Def("dps_poly", "Polymorph", "PY", PlayerClass.Dps, KeybindManager.Action.DpsPoly,
            SpellSchool.Arcane, new Color(1f, 0.7f, 0.9f), CombatUseMode.Always,
            "1.5s cast. Sheep your target (DR). Breaks on damage."));
        list.Add(Def("dps_trinket", "Trinket", "TR", PlayerClass.Dps, KeybindManager.Action.DpsTrinket,
            SpellSchool.None, new Color(0.95f, 0.75f, 0.35f), CombatUseMode.Always,
            "Break crowd control. Long cooldown."));

        // ── Close-quarters melee (vs ranged)
        list.Add(Def("melee_strike", "Strike", "ST", PlayerClass.Melee, KeybindManager.Action.MeleeStrike,
            SpellSchool.None, new Color(0.9f, 0.45f, 0.3f), CombatUseMode.Always,
            "Instant melee strike. Enables auto-attack."));
        list.Add(Def("melee_slam", "Slam", "SL", PlayerClass.Melee, KeybindManager.Action.MeleeSlam,
            SpellSchool.None, new Color(0.85f, 0.35f, 0.25f), CombatUseMode.Always,
            "Heavy melee hit. Short cooldown."));
        list.Add(Def("melee_whirl", "Whirlwind", "WW", PlayerClass.Melee, KeybindManager.Action.MeleeWhirl,
            SpellSchool.None, new Color(0.95f, 0.55f, 0.25f), CombatUseMode.Always,
            "AoE melee around you."));
        list.Add(Def("melee_ham", "Hamstring", "HS", PlayerClass.Melee, KeybindManager.Action.MeleeHamstring,
            SpellSchool.None, new Color(0.7f, 0.5f, 0.3f), CombatUseMode.Always,
            "Melee. 50% slow for 8s. 10% chance to root 5s (DR)."));
        list.Add(Def("melee_charge", "Charge", "CH", PlayerClass.Melee, KeybindManager.Action.MeleeCharge,
            SpellSchool.None, new Color(0.85f, 0.4f, 0.2f), CombatUseMode.Always,
            "Charge a hostile 8–20 yards away. Closes the gap and deals damage."));
        list.Add(Def("melee_kick", "Kick", "KK", PlayerClass.Melee, KeybindManager.Action.MeleeKick,
            SpellSchool.None, new Color(0.8f, 0.4f, 0.35f), CombatUseMode.Always,
            "Interrupt an enemy cast and lock that school."));
        list.Add(Def("melee_stun", "Stun", "STN", PlayerClass.Melee, KeybindManager.Action.MeleeStun,
            SpellSchool.None, new Color(0.9f, 0.7f, 0.3f), CombatUseMode.Always,
            "Stun your target (DR)."));
        list.Add(Def("melee_trinket", "Trinket", "TR", PlayerClass.Melee, KeybindManager.Action.MeleeTrinket,
            SpellSchool.None, new Color(0.95f, 0.75f, 0.35f), CombatUseMode.Always,
            "Break crowd control. Long cooldown."));

        // ── Healer (ranged) — heal / CC / cleanse + utility
        list.Add(Def("heal_flash", "Flash Heal", "FH", PlayerClass.Healer, KeybindManager.Action.HealFlash,
            SpellSchool.Holy, new Color(0.95f, 0.9f, 0.55f), CombatUseMode.Always,
            "1.5s cast. Heal a friendly target."));
        // Shares the HS short label with Hamstring; icons are cached by id, so the two still get
        // separate sprites.
        list.Add(Def("heal_stun", "Holy Stun", "HS", PlayerClass.Healer, KeybindManager.Action.HealStun,
            SpellSchool.Holy, new Color(1f, 0.85f, 0.4f), CombatUseMode.Always,
            "Instant. Stun a hostile target for 6s (DR)."));
        list.Add(Def("heal_renew", "Renew", "RN", PlayerClass.Healer, KeybindManager.Action.HealRenew,
            SpellSchool.Holy, new Color(0.55f, 0.95f, 0.55f), CombatUseMode.Always,
            "Instant HoT on a friend. Ticks over 12s."));
        list.Add(Def("heal_cleanse", "Cleanse", "CL", PlayerClass.Healer, KeybindManager.Action.HealCleanse,
            SpellSchool.Holy, new Color(0.7f, 0.9f, 1f), CombatUseMode.Always,
            "Dispel magical crowd control from a friend."));
        list.Add(Def("heal_trinket", "Trinket", "TR", PlayerClass.Healer, KeybindManager.Action.HealTrinket,
            SpellSchool.None, new Color(0.95f, 0.75f, 0.35f), CombatUseMode.Always,
            "Break crowd control. Long cooldown."));

        // ── Shared utility: Wand (casters, ranged) · Attack (all classes) — cost-free auto-attack
        list.Add(Def("wand_shoot", "Wand Shoot", "WS", PlayerClass.Dps, KeybindManager.Action.HealWand,
            SpellSchool.None, new Color(0.55f, 0.85f, 1f), CombatUseMode.Always,
            "Toggle wand auto-attack. No mana cost."));
        // Registered under PlayerClass.Melee, yet IsAvailableTo opens it to every playable class;
        // the wand above is registered as Dps and opened to both casters the same way.
        list.Add(Def("melee_attack", "Attack", "AT", PlayerClass.Melee, KeybindManager.Action.AutoAttack,
            SpellSchool.None, new Color(0.9f, 0.75f, 0.35f), CombatUseMode.Always,
            "Toggle melee auto-attack."));

        // Legacy id — still resolvable from old layouts; hidden from the picker.
        list.Add(Def("auto_attack", "Attack", "AT", PlayerClass.Melee, KeybindManager.Action.AutoAttack,
            SpellSchool.None, new Color(0.75f, 0.75f, 0.7f), CombatUseMode.Always,
            "Toggle melee auto-attack."));

        // Index every entry by Id so Get is a dictionary lookup rather than a scan of the list.
        _all = list;
        _byId = new Dictionary<string, AbilityDefinition>();
        foreach (var a in _all) _byId[a.Id] = a;
    }

    /// <summary>
    /// Forwards to the AbilityDefinition constructor. combatUse defaults to Always, and the
    /// constructor turns a null description into the display name.
    /// </summary>
    private static AbilityDefinition Def(string id, string name, string shortLabel, PlayerClass cls,
        KeybindManager.Action action, SpellSchool school, Color accent, CombatUseMode combatUse = CombatUseMode.Always, string description = null)
    {
        return new AbilityDefinition(id, name, shortLabel, cls, action, school, accent, combatUse, description);
    }

    /// <summary>
    /// Returns null for null or empty ids and for ids not in the catalog, so the empty strings in
    /// DefaultBarIds resolve to no ability. auto_attack still resolves here even though ForClass
    /// hides it.
    /// </summary>
    public static AbilityDefinition Get(string id)
    {
        Ensure();
        if (string.IsNullOrEmpty(id)) return null;
        return _byId.TryGetValue(id, out var d) ? d : null;
    }

    /// <summary>
    /// Dps and Healer count as casters; IsAvailableTo uses this to decide who may place wand_shoot.
    /// </summary>
    public static bool IsCaster(PlayerClass cls) => cls == PlayerClass.Dps || cls == PlayerClass.Healer;

    /// <summary>Wand Shoot is casters only; Attack is open to every playable class; everything else is class-exact.</summary>
    public static bool IsAvailableTo(AbilityDefinition a, PlayerClass cls)
    {
        if (a == null) return false;
        if (a.Id == "wand_shoot") return IsCaster(cls);
        // Both attack ids defer to PlayerClassInfo.IsPlayable rather than to their registered
        // Melee class.
        if (a.Id == "melee_attack" || a.Id == "auto_attack") return PlayerClassInfo.IsPlayable(cls);
        // Default rule is an exact match on the definition's Class, e.g. dps_bolt is available to
        // Dps only and heal_flash to Healer only.
        return a.Class == cls;
    }

    /// <summary>Auto utility spells live on the bar but are omitted from ability picker tabs.</summary>
    public static bool IsAutoStyle(AbilityDefinition a) =>
        a != null && (a.Id == "wand_shoot" || a.Id == "melee_attack" || a.Id == "auto_attack" ||
                      a.CombatAction == KeybindManager.Action.AutoAttack ||
                      a.CombatAction == KeybindManager.Action.HealWand);

    /// <summary>All abilities available to a class (excludes the hidden legacy attack id).</summary>
    public static List<AbilityDefinition> ForClass(PlayerClass cls)
    {
        Ensure();
        var list = new List<AbilityDefinition>();
        foreach (var a in _all)
        {
            if (a.Id == "auto_attack") continue; // hidden legacy id
            // Keeps catalog order. For Healer this yields the five heal_ entries, then wand_shoot,
            // then melee_attack if Healer is playable.
            if (IsAvailableTo(a, cls)) list.Add(a);
        }
        return list;
    }

    /// <summary>Per-class default 12-slot hotbar.</summary>
    public static string[] DefaultBarIds(PlayerClass cls)
    {
        // Each array has exactly 12 entries, with empty strings for open slots. Any class other
        // than Healer and Melee, Dps included, gets the default caster bar.
        switch (cls)
        {
            case PlayerClass.Healer:
                // Uses melee_attack, never auto_attack, so these layouts need no migration.
                return new[] { "heal_flash", "heal_stun", "heal_renew", "heal_cleanse", "heal_trinket",
                               "wand_shoot", "melee_attack", "", "", "", "", "" };
            case PlayerClass.Melee:
                return new[] { "melee_strike", "melee_slam", "melee_whirl", "melee_ham", "melee_charge", "melee_kick", "melee_stun",
                               "melee_attack", "melee_trinket", "", "", "" };
            default:
                return new[] { "dps_bolt", "dps_lance", "dps_nova", "dps_snare", "dps_kick", "dps_poly", "dps_trinket",
                               "wand_shoot", "melee_attack", "", "", "" };
        }
    }

    /// <summary>Migrate legacy auto-attack id to melee_attack.</summary>
    public static string MigrateAbilityId(string id)
    {
        // Only auto_attack is rewritten; every other id, null and unknown ones included, passes
        // through unchanged.
        return id == "auto_attack" ? "melee_attack" : id;
    }
}
