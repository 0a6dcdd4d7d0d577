/*
 * Holds one serializable item definition: identity, slot, quality, auto-attack values, gear stats,
 * price and visual path. RollAutoDamage and DamageLabel both rely on HasDamageRange, so a valid
 * min/max range replaces the flat autoDamage in both combat rolls and display. The static helpers
 * turn quality into a colour and slot into display text. Clone returns a separate copy so a shared
 * definition is not changed through an owned item.
 */
using System;
using UnityEngine;

/// <summary>One item definition — data-driven so adding gear is just adding an entry.</summary>
[Serializable]
public class ItemDef
{
    public string id;
    public string displayName;
    public EquipSlot slot;
    public WeaponKind weaponKind;
    public ItemQuality quality = ItemQuality.Common;
    public bool isRangedWeapon;
    /// <summary>
    /// Flat per-swing damage, used when no valid min/max range is set.
    /// </summary>
    public float autoDamage = 10;
    /// <summary>Rolled once per swing inside [min,max]. If max &gt; min, overrides autoDamage.</summary>
    public float autoDamageMin;
    public float autoDamageMax;
    public float swingSeconds = 2.0f;
    public float autoRange = 5f;
    public SpellSchool damageSchool;
    public Color tint = Color.white;
    public string description;
    public int price;
    public string visualPrefabPath;   // Resources path to a weapon mesh/prefab, e.g. "Weapons/Blade_Iron_01"

    // Gear stat bonuses (a minimal stat layer: effective = class base + gear).
    public int armor;                  // mitigates physical damage only
    public int stamina;                // +max HP (1 sta = 10 HP)
    public int intellect;              // +max mana (1 int = 15)
    public int strength;               // 1 = +1 attack power
    public int agility;                // reserved (no melee crit in 1:1 TBC)
    public int spirit;                 // reserved

    /// <summary>
    /// Both conditions must hold. For example, min 0 with max 20 is not a range, so autoDamage is
    /// used.
    /// </summary>
    public bool HasDamageRange => autoDamageMax > autoDamageMin && autoDamageMin > 0f;

    public float RollAutoDamage()
    {
        if (HasDamageRange)
            return UnityEngine.Random.Range(autoDamageMin, autoDamageMax);
        return autoDamage;
    }

    public string DamageLabel()
    {
        // The :0 format rounds, so min 12.4 and max 18.6 show as "12-19".
        string range = HasDamageRange
            ? $"{autoDamageMin:0}-{autoDamageMax:0}"
            : $"{autoDamage:0}";
        if (damageSchool != SpellSchool.Physical)
            return $"{range} {damageSchool}";
        return range;
    }

    public static Color QualityColor(ItemQuality q) => q switch
    {
        ItemQuality.Poor     => new Color(0.62f, 0.62f, 0.62f),
        ItemQuality.Common   => Color.white,
        ItemQuality.Uncommon => new Color(0.12f, 1f, 0f),
        ItemQuality.Rare     => new Color(0f, 0.44f, 0.87f),
        ItemQuality.Epic     => new Color(0.64f, 0.21f, 0.93f),
        _ => Color.white
    };

    public static string SlotLabel(EquipSlot s) => s switch
    {
        EquipSlot.MainHand => "Main Hand",
        EquipSlot.OffHand  => "Off Hand",
        EquipSlot.Wand     => "Wand",
        EquipSlot.Head     => "Head",
        EquipSlot.Neck     => "Neck",
        EquipSlot.Chest    => "Chest",
        EquipSlot.Hands    => "Hands",
        EquipSlot.Legs     => "Legs",
        EquipSlot.Feet     => "Feet",
        EquipSlot.Ring1 or EquipSlot.Ring2       => "Finger",
        EquipSlot.Trinket1 or EquipSlot.Trinket2 => "Trinket",
        _ => s.ToString()
    };

    public static ItemDef Clone(ItemDef src)
    {
        if (src == null) return null;
        // Copies each field one by one, so any new field must also be added here or clones will
        // silently leave it at its default.
        return new ItemDef
        {
            id = src.id,
            displayName = src.displayName,
            slot = src.slot,
            weaponKind = src.weaponKind,
            quality = src.quality,
            isRangedWeapon = src.isRangedWeapon,
            autoDamage = src.autoDamage,
            autoDamageMin = src.autoDamageMin,
            autoDamageMax = src.autoDamageMax,
            swingSeconds = src.swingSeconds,
            autoRange = src.autoRange,
            damageSchool = src.damageSchool,
            tint = src.tint,
            description = src.description,
            price = src.price,
            visualPrefabPath = src.visualPrefabPath,
            armor = src.armor,
            stamina = src.stamina,
            intellect = src.intellect,
            strength = src.strength,
            agility = src.agility,
            spirit = src.spirit
        };
    }
}
