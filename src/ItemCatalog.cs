/*
 * Holds a fixed set of item templates built once in the static constructor, indexes them by id
 * string and hands out per-player copies. The static constructor assigns every public field first,
 * then fills the lookup from the vendor list plus a few explicit registrations, so those fields
 * must be set before that indexing runs. Find returns the shared template itself, while
 * CreateFromId, DefaultMainHand, DefaultWand and StarterBag return ItemDef.Clone results.
 * AllVendorStock builds a fresh list of the same templates on each call.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ItemCatalog
{
    /// <summary>
    /// Shared templates, assigned only in the static constructor; readonly stops the fields being
    /// reassigned, but the objects' own fields can still be set, and any such change is seen by
    /// every caller of Find and AllVendorStock.
    /// </summary>
    public static readonly ItemDef TrainingSword;
    public static readonly ItemDef ApprenticeWand;
    public static readonly ItemDef NoviceHolyWand;
    public static readonly ItemDef NoviceFrostWand;
    public static readonly ItemDef ApprenticeStaff;
    public static readonly ItemDef IronSword;
    public static readonly ItemDef AdeptWand;
    public static readonly ItemDef OakStaff;
    public static readonly ItemDef WoodShield;
    public static readonly ItemDef ClothCap;
    public static readonly ItemDef LeatherHelm;
    public static readonly ItemDef CopperAmulet;
    public static readonly ItemDef SilverPendant;
    public static readonly ItemDef ClothGloves;
    public static readonly ItemDef LeatherGloves;
    public static readonly ItemDef ClothRobe;
    public static readonly ItemDef LeatherVest;
    public static readonly ItemDef MailChest;
    public static readonly ItemDef ClothPants;
    public static readonly ItemDef LeatherLegs;
    public static readonly ItemDef ClothBoots;
    public static readonly ItemDef LeatherBoots;
    public static readonly ItemDef LuckyCharm;
    public static readonly ItemDef ArenaMedal;
    public static readonly ItemDef CopperBand;
    public static readonly ItemDef SilverSignet;

    /// <summary>
    /// Maps id to the shared template; filled in the static constructor and only read afterwards,
    /// by Find.
    /// </summary>
    static readonly Dictionary<string, ItemDef> ById;

    static ItemCatalog()
    {
        // Melee starter weapon with a single autoDamage value and no min/max pair; with a 2 s
        // swing the tooltip's rate comes out at 14 / 2 = 7.0 damage per second.
        TrainingSword = new ItemDef
        {
            id = "sword_training",
            displayName = "Training Sword",
            slot = EquipSlot.MainHand,
            weaponKind = WeaponKind.Sword,
            isRangedWeapon = false,
            autoDamage = 14f, swingSeconds = 2f, autoRange = 5f,
            tint = new Color(0.75f, 0.78f, 0.85f),
            description = "Melee auto-attack. No mana.", price = 25, quality = ItemQuality.Common,
            strength = 2, stamina = 1,
            visualPrefabPath = "Weapons/Sword1_Silver"
        };

        // Wands go in the Wand slot rather than MainHand and carry both autoDamage and an 8–15
        // pair; when the tooltip uses the pair it averages (8 + 15) / 2 = 11.5 instead of
        // autoDamage 11, giving 11.5 / 1.4 ≈ 8.2 per second.
        ApprenticeWand = new ItemDef
        {
            id = "wand_apprentice",
            displayName = "Apprentice Wand",
            slot = EquipSlot.Wand,
            weaponKind = WeaponKind.Wand,
            isRangedWeapon = true,
            autoDamage = 11f,
            autoDamageMin = 8f,
            autoDamageMax = 15f,
            swingSeconds = 1.4f, autoRange = 40f,
            damageSchool = SpellSchool.Holy,
            tint = new Color(1f, 0.92f, 0.55f),
            description = "Novice holy wand. 8–15 Holy. No spell power. Swing 1.4s.",
            price = 25,
            quality = ItemQuality.Common,
            intellect = 1
        };

        // Same damage, speed, range and school as ApprenticeWand; only tint, description, a lower
        // price and the missing intellect bonus differ.
        NoviceHolyWand = new ItemDef
        {
            id = "wand_novice_holy",
            displayName = "Novice Holy Wand",
            slot = EquipSlot.Wand,
            weaponKind = WeaponKind.Wand,
            isRangedWeapon = true,
            autoDamage = 11f,
            autoDamageMin = 8f,
            autoDamageMax = 15f,
            swingSeconds = 1.4f, autoRange = 40f,
            damageSchool = SpellSchool.Holy,
            tint = new Color(1f, 0.95f, 0.65f),
            description = "Starter wand. 8–15 Holy damage. No bonuses. 1.4s.",
            price = 10,
            quality = ItemQuality.Common
        };

        // Frost counterpart of NoviceHolyWand with identical numbers; DefaultWand hands a copy of
        // it to Mage and Warlock.
        NoviceFrostWand = new ItemDef
        {
            id = "wand_novice_frost",
            displayName = "Novice Frost Wand",
            slot = EquipSlot.Wand,
            weaponKind = WeaponKind.Wand,
            isRangedWeapon = true,
            autoDamage = 11f,
            autoDamageMin = 8f,
            autoDamageMax = 15f,
            swingSeconds = 1.4f, autoRange = 40f,
            damageSchool = SpellSchool.Frost,
            tint = new Color(0.55f, 0.82f, 1f),
            description = "Starter wand. 8–15 Frost damage. No bonuses. 1.4s.",
            price = 10,
            quality = ItemQuality.Common
        };

        // Caster main-hand: a melee staff with range 5, while ranged attacks come from the
        // separate Wand slot; DefaultMainHand gives a copy to every class except Melee.
        ApprenticeStaff = new ItemDef
        {
            id = "staff_apprentice",
            displayName = "Apprentice Staff",
            slot = EquipSlot.MainHand,
            weaponKind = WeaponKind.Staff,
            isRangedWeapon = false,
            autoDamage = 12f, swingSeconds = 2.2f, autoRange = 5f,
            tint = new Color(0.45f, 0.7f, 1f),
            description = "Caster staff — Melee Attack. Equip a wand for Wand Shoot.",
            price = 25,
            quality = ItemQuality.Common,
            intellect = 2, stamina = 1
        };
        // Upgrade tier, one item per line; IronSword does not set isRangedWeapon, so it keeps
        // whatever value ItemDef starts with.
        IronSword  = new ItemDef { id = "sword_iron",    displayName = "Iron Sword",    slot = EquipSlot.MainHand, weaponKind = WeaponKind.Sword, autoDamage = 18f, swingSeconds = 2f, autoRange = 5f, tint = new Color(0.65f, 0.7f, 0.8f), description = "Sturdier steel.", price = 60, quality = ItemQuality.Uncommon, strength = 3, stamina = 2, visualPrefabPath = "Weapons/Sword15_Iron" };
        AdeptWand  = new ItemDef { id = "wand_adept",    displayName = "Adept Wand",    slot = EquipSlot.Wand,     weaponKind = WeaponKind.Wand, isRangedWeapon = true, autoDamage = 15f, autoDamageMin = 12f, autoDamageMax = 18f, swingSeconds = 1.4f, autoRange = 40f, damageSchool = SpellSchool.Holy, tint = new Color(1f, 0.75f, 0.25f), description = "Stronger wand bolts. No spell power.", price = 60, quality = ItemQuality.Uncommon, intellect = 3, spirit = 1 };
        OakStaff   = new ItemDef { id = "staff_oak",     displayName = "Oak Staff",     slot = EquipSlot.MainHand, weaponKind = WeaponKind.Staff, isRangedWeapon = false, autoDamage = 16f, swingSeconds = 2.1f, autoRange = 5f, tint = new Color(0.35f, 0.6f, 0.95f), description = "Reinforced caster staff — Melee Attack.", price = 60, quality = ItemQuality.Uncommon, intellect = 3, stamina = 2 };
        WoodShield = new ItemDef { id = "shield_wood",   displayName = "Wood Shield",   slot = EquipSlot.OffHand,  tint = new Color(0.55f, 0.4f, 0.25f), description = "Off-hand shield (cosmetic for now).", price = 35, quality = ItemQuality.Common, armor = 45, stamina = 2 };

        // ---- Head ----
        ClothCap   = new ItemDef { id = "cloth_cap",     displayName = "Cloth Cap",     slot = EquipSlot.Head,     tint = new Color(0.7f, 0.65f, 0.55f), description = "Starter head piece.", price = 15, quality = ItemQuality.Common, armor = 8, intellect = 1, stamina = 1 };
        LeatherHelm= new ItemDef { id = "leather_helm",  displayName = "Leather Helm",  slot = EquipSlot.Head,     tint = new Color(0.5f, 0.35f, 0.25f), description = "Sturdier headgear.", price = 40, quality = ItemQuality.Uncommon, armor = 22, stamina = 3, strength = 2 };

        // ---- Neck ----
        CopperAmulet = new ItemDef { id = "neck_copper", displayName = "Copper Amulet", slot = EquipSlot.Neck,     tint = new Color(0.78f, 0.55f, 0.28f), description = "A simple copper necklace.", price = 22, quality = ItemQuality.Common, stamina = 2, spirit = 1 };
        SilverPendant=new ItemDef { id = "neck_silver",  displayName = "Silver Pendant",slot = EquipSlot.Neck,     tint = new Color(0.82f, 0.84f, 0.9f),  description = "Polished silver on a thin chain.", price = 55, quality = ItemQuality.Uncommon, intellect = 3, stamina = 2, spirit = 2 };

        // ---- Hands ----
        ClothGloves= new ItemDef { id = "cloth_gloves",  displayName = "Cloth Gloves",  slot = EquipSlot.Hands,    tint = new Color(0.65f, 0.6f, 0.55f), description = "Soft caster gloves.", price = 16, quality = ItemQuality.Common, armor = 6, intellect = 2 };
        LeatherGloves=new ItemDef { id = "leather_gloves",displayName = "Leather Gloves",slot = EquipSlot.Hands,    tint = new Color(0.48f, 0.34f, 0.22f), description = "Reinforced fighting gloves.", price = 38, quality = ItemQuality.Uncommon, armor = 18, strength = 2, agility = 2, stamina = 1 };

        // ---- Chest ----
        ClothRobe  = new ItemDef { id = "cloth_robe",    displayName = "Travel Robe",   slot = EquipSlot.Chest,    tint = new Color(0.35f, 0.4f, 0.55f), description = "Starter chest.", price = 20, quality = ItemQuality.Common, armor = 18, intellect = 2, stamina = 2, spirit = 1 };
        LeatherVest= new ItemDef { id = "leather_vest",  displayName = "Leather Vest",  slot = EquipSlot.Chest,    tint = new Color(0.45f, 0.32f, 0.22f), description = "Starter melee chest.", price = 20, quality = ItemQuality.Common, armor = 28, stamina = 3, strength = 2 };
        MailChest  = new ItemDef { id = "mail_chest",    displayName = "Mail Chest",    slot = EquipSlot.Chest,    tint = new Color(0.55f, 0.58f, 0.65f), description = "Heavier chest piece.", price = 55, quality = ItemQuality.Uncommon, armor = 55, stamina = 4, strength = 3 };

        // ---- Legs ----
        ClothPants = new ItemDef { id = "cloth_pants",   displayName = "Cloth Pants",   slot = EquipSlot.Legs,     tint = new Color(0.3f, 0.32f, 0.4f), description = "Simple leg wraps.", price = 18, quality = ItemQuality.Common, armor = 12, intellect = 1, stamina = 1 };
        LeatherLegs= new ItemDef { id = "leather_legs",displayName = "Leather Legs",  slot = EquipSlot.Legs,     tint = new Color(0.42f, 0.3f, 0.2f), description = "Reinforced trousers.", price = 45, quality = ItemQuality.Uncommon, armor = 32, stamina = 3, strength = 2 };

        // ---- Feet ----
        ClothBoots = new ItemDef { id = "cloth_boots",   displayName = "Cloth Boots",   slot = EquipSlot.Feet,     tint = new Color(0.4f, 0.35f, 0.3f), description = "Soft shoes.", price = 15, quality = ItemQuality.Common, armor = 7, spirit = 1 };
        LeatherBoots=new ItemDef { id = "leather_boots", displayName = "Leather Boots", slot = EquipSlot.Feet,     tint = new Color(0.38f, 0.28f, 0.18f), description = "Travel-ready boots.", price = 40, quality = ItemQuality.Uncommon, armor = 20, stamina = 2, agility = 2 };

        // ---- Trinkets / rings ----
        LuckyCharm = new ItemDef { id = "trinket_lucky", displayName = "Lucky Charm",   slot = EquipSlot.Trinket1, tint = new Color(0.95f, 0.8f, 0.35f), description = "A shiny trinket.", price = 50, quality = ItemQuality.Uncommon, stamina = 3 };
        // The only Rare-quality item in the catalog, so it is the only one whose tooltip name
        // takes the Rare quality colour.
        ArenaMedal = new ItemDef { id = "trinket_medal", displayName = "Arena Medal",   slot = EquipSlot.Trinket1, tint = new Color(0.85f, 0.55f, 0.2f), description = "Proof of the pits.", price = 80, quality = ItemQuality.Rare, stamina = 4, strength = 2, intellect = 2 };
        // Rings and trinkets are all defined for the first slot of their pair, Ring1 or Trinket1.
        CopperBand = new ItemDef { id = "ring_copper",   displayName = "Copper Band",   slot = EquipSlot.Ring1,    tint = new Color(0.75f, 0.5f, 0.3f), description = "Simple copper ring.", price = 20, quality = ItemQuality.Common, stamina = 1 };
        SilverSignet=new ItemDef { id = "ring_silver",   displayName = "Silver Signet", slot = EquipSlot.Ring1,    tint = new Color(0.8f, 0.82f, 0.88f), description = "Fits either ring finger.", price = 45, quality = ItemQuality.Uncommon, intellect = 2, stamina = 2 };

        // Built only after every field above is assigned, because AllVendorStock reads those
        // fields; run earlier, it would list null entries and reading def.id would throw.
        ById = new Dictionary<string, ItemDef>();
        foreach (var def in AllVendorStock())
        {
            // Indexer assignment instead of Add, so a repeated id replaces the earlier entry
            // rather than throwing; the 26 ids in the vendor list are all distinct.
            ById[def.id] = def;
        }
        // Each of these templates is also in AllVendorStock, so each call stores the same object
        // under the same id again and the dictionary still holds 26 entries.
        Register(TrainingSword);
        Register(ApprenticeWand);
        Register(NoviceHolyWand);
        Register(NoviceFrostWand);
        Register(ApprenticeStaff);
        Register(ClothCap);
        Register(ClothRobe);
        Register(LeatherVest);
        Register(CopperAmulet);
        Register(ClothGloves);
        Register(LeatherGloves);
    }

    /// <summary>
    /// Adds or replaces an entry by id, skipping a null def or a null or empty id so the dictionary
    /// is never given a null key.
    /// </summary>
    static void Register(ItemDef def)
    {
        if (def != null && !string.IsNullOrEmpty(def.id))
        {
            ById[def.id] = def;
        }
    }

    /// <summary>
    /// Returns the shared template, not a copy, so changing the result changes the catalog entry
    /// for all later callers; null, empty and unknown ids all give null, and matching is
    /// case-sensitive because ById uses the default string comparer.
    /// </summary>
    public static ItemDef Find(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        ItemDef def;
        if (!ById.TryGetValue(id, out def))
        {
            return null;
        }

        return def;
    }

    /// <summary>
    /// Returns ItemDef.Clone of the template so an owned item is a separate object from the catalog
    /// entry; an empty or unknown id passes Find's null straight through.
    /// </summary>
    public static ItemDef CreateFromId(string id)
    {
        var template = Find(id);
        if (template == null)
        {
            return null;
        }

        return ItemDef.Clone(template);
    }

    /// <summary>
    /// Builds a new list of 26 templates on every call, ordered weapons, shield, armour by slot,
    /// then trinkets and rings; callers may change the list freely, but its entries are the shared
    /// templates, so a copy is needed before one is given to a player.
    /// </summary>
    public static List<ItemDef> AllVendorStock()
    {
        var list = new List<ItemDef>();
        list.Add(TrainingSword);
        list.Add(IronSword);
        list.Add(NoviceHolyWand);
        list.Add(NoviceFrostWand);
        list.Add(ApprenticeWand);
        list.Add(AdeptWand);
        list.Add(ApprenticeStaff);
        list.Add(OakStaff);
        list.Add(WoodShield);
        list.Add(ClothCap);
        list.Add(LeatherHelm);
        list.Add(CopperAmulet);
        list.Add(SilverPendant);
        list.Add(ClothGloves);
        list.Add(LeatherGloves);
        list.Add(ClothRobe);
        list.Add(LeatherVest);
        list.Add(MailChest);
        list.Add(ClothPants);
        list.Add(LeatherLegs);
        list.Add(ClothBoots);
        list.Add(LeatherBoots);
        list.Add(LuckyCharm);
        list.Add(ArenaMedal);
        list.Add(CopperBand);
        list.Add(SilverSignet);
        return list;
    }

    /// <summary>
    /// Only PlayerClass.Melee gets the sword; every other value, Healer, Mage and Warlock included,
    /// gets the staff.
    /// </summary>
    public static ItemDef DefaultMainHand(PlayerClass c)
    {
        if (c == PlayerClass.Melee)
        {
            return ItemDef.Clone(TrainingSword);
        }

        return ItemDef.Clone(ApprenticeStaff);
    }

    /// <summary>Starter wand for the caster classes. Melee gets none.</summary>
    public static ItemDef DefaultWand(PlayerClass c)
    {
        // Healer maps to the Holy wand and Mage or Warlock to the Frost wand; Melee and any other
        // class get null, so callers must cope with an empty wand slot.
        if (c == PlayerClass.Healer)
        {
            return ItemDef.Clone(NoviceHolyWand);
        }

        if (c == PlayerClass.Mage || c == PlayerClass.Warlock)
        {
            return ItemDef.Clone(NoviceFrostWand);
        }

        return null;
    }

    /// <summary>
    /// Every class starts with a cap and an amulet; Melee then gets leather gloves and a ring for 4
    /// items, every other class cloth gloves, a training sword and a ring for 5. All entries are
    /// clones, so each call yields new objects.
    /// </summary>
    public static List<ItemDef> StarterBag(PlayerClass c)
    {
        var list = new List<ItemDef>();
        list.Add(ItemDef.Clone(ClothCap));
        list.Add(ItemDef.Clone(CopperAmulet));
        if (c == PlayerClass.Melee)
        {
            list.Add(ItemDef.Clone(LeatherGloves));
            list.Add(ItemDef.Clone(CopperBand));
        }
        else
        {
            list.Add(ItemDef.Clone(ClothGloves));
            list.Add(ItemDef.Clone(TrainingSword));
            list.Add(ItemDef.Clone(CopperBand));
        }

        return list;
    }
}
