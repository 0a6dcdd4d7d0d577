/*
 * Keeps a character's equipped items, keyed by slot, and a bag list, and mirrors both to the
 * active character's roster entry as item id strings. EnsureStarterLoadout rebuilds the state from
 * that saved entry, moves a wand out of the main hand, and fills empty core slots from catalog
 * defaults. It then persists once, raises Changed and refreshes the weapon visual. Later bag and
 * slot moves change the state first, then persist and notify. Saved equipped ids are positioned by
 * EquipSlot value, and bag ids keep bag order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Equipment : MonoBehaviour
{
    /// <summary>
    /// TryAddToBag and UnequipToBag refuse to add past this count; LoadFromSlot appends saved bag
    /// ids without checking it.
    /// </summary>
    public const int BagSlots = 16;

    /// <summary>
    /// Raised after a change has been persisted; calls made with notify false skip it, so
    /// EnsureStarterLoadout raises it once at the end.
    /// </summary>
    public event Action Changed;

    /// <summary>
    /// A slot missing from the dictionary means it is empty; unequipping removes the key rather
    /// than storing null.
    /// </summary>
    readonly Dictionary<EquipSlot, ItemDef> _equipped = new Dictionary<EquipSlot, ItemDef>();
    readonly List<ItemDef> _bag = new List<ItemDef>();

    public IReadOnlyList<ItemDef> Bag => _bag;

    public ItemDef Get(EquipSlot slot) => _equipped.TryGetValue(slot, out ItemDef i) ? i : null;
    public ItemDef MainHand => Get(EquipSlot.MainHand);
    public ItemDef EquippedWand => Get(EquipSlot.Wand);

    /// <summary>
    /// Rings and trinkets may go in either of their two slots, so an item whose own slot is Ring2
    /// still fits Ring1; every other item fits only its own slot.
    /// </summary>
    public static bool FitsSlot(ItemDef item, EquipSlot slot)
    {
        if (item == null)
            return false;
        if (item.slot == slot)
            return true;
        if (IsRing(item.slot) && IsRing(slot))
            return true;
        if (IsTrinket(item.slot) && IsTrinket(slot))
            return true;
        return false;
    }

    public static bool IsRing(EquipSlot s) => s == EquipSlot.Ring1 || s == EquipSlot.Ring2;

    public static bool IsTrinket(EquipSlot s) => s == EquipSlot.Trinket1 || s == EquipSlot.Trinket2;

    public void EnsureStarterLoadout(PlayerClass playerClass)
    {
        var session = GameSession.Instance;
        var saved = session != null ? CharacterRoster.Find(session.ActiveCharacterId) : null;

        // Clearing first means a character with no saved gear starts from an empty loadout instead
        // of keeping what this component held before.
        _equipped.Clear();
        _bag.Clear();

        // A saved entry whose arrays hold only empty ids counts as having no gear.
        if (saved != null && HasPersistedGear(saved))
            LoadFromSlot(saved);

        // Migration runs before the caster check, so a migrated wand fills the Wand slot and no
        // default wand is added.
        MigrateLegacyWandFromMainHand();
        EnsureCasterStarterWand(playerClass);

        if (MainHand == null)
            Equip(ItemCatalog.DefaultMainHand(playerClass), EquipSlot.MainHand, notify: false);

        if (Get(EquipSlot.Chest) == null)
        {
            var chest = playerClass == PlayerClass.Melee
                ? ItemDef.Clone(ItemCatalog.LeatherVest)
                : ItemDef.Clone(ItemCatalog.ClothRobe);
            Equip(chest, chest.slot, notify: false);
        }

        if (Get(EquipSlot.Head) == null)
            Equip(ItemDef.Clone(ItemCatalog.ClothCap), EquipSlot.Head, notify: false);
        if (Get(EquipSlot.Neck) == null)
            Equip(ItemDef.Clone(ItemCatalog.CopperAmulet), EquipSlot.Neck, notify: false);
        if (Get(EquipSlot.Hands) == null)
        {
            var hands = playerClass == PlayerClass.Melee
                ? ItemDef.Clone(ItemCatalog.LeatherGloves)
                : ItemDef.Clone(ItemCatalog.ClothGloves);
            Equip(hands, EquipSlot.Hands, notify: false);
        }

        // The starter bag is given only when nothing was persisted; a saved character whose bag is
        // empty keeps it empty.
        if (_bag.Count == 0)
        {
            if (saved == null || !HasPersistedGear(saved))
            {
                var starterBag = ItemCatalog.StarterBag(playerClass);
                // TryAddToBag returns false once BagSlots is reached, so starter items beyond the
                // cap are dropped.
                foreach (var item in starterBag)
                    TryAddToBag(item, notify: false);
            }
        }

        // Writes the filled-in defaults back, so the next load finds persisted gear and skips the
        // starter bag.
        PersistToActiveCharacter();
        Changed?.Invoke();
        GetComponent<WeaponVisual>()?.Refresh();
    }

    /// <summary>Wands moved from main hand to no-melee wand slot.</summary>
    void MigrateLegacyWandFromMainHand()
    {
        // Only a main-hand item whose weapon kind is Wand is moved; anything else stays put.
        var mh = MainHand;
        if (mh == null || mh.weaponKind != WeaponKind.Wand)
            return;

        // If the wand slot is already taken, the old main-hand wand goes to the bag instead; with
        // the bag full it stays in the main hand, as UnequipToBag keeps an item equipped.
        _equipped.Remove(EquipSlot.MainHand);
        if (Get(EquipSlot.Wand) == null)
            _equipped[EquipSlot.Wand] = mh;
        else if (!TryAddToBag(mh, notify: false))
            _equipped[EquipSlot.MainHand] = mh;
    }

    void EnsureCasterStarterWand(PlayerClass playerClass)
    {
        // Only Mage and Healer get a default wand, and only if none is equipped after loading and
        // migration.
        if (playerClass != PlayerClass.Mage && playerClass != PlayerClass.Healer)
            return;
        if (Get(EquipSlot.Wand) != null)
            return;

        var starterWand = ItemCatalog.DefaultWand(playerClass);
        if (starterWand != null)
            Equip(starterWand, EquipSlot.Wand, notify: false);
    }

    /// <summary>
    /// Null arrays count as empty; one non-empty id in either array is enough.
    /// </summary>
    static bool HasPersistedGear(CharacterSlotData slot)
    {
        if (slot.equippedIds != null)
        {
            foreach (var id in slot.equippedIds)
            {
                if (!string.IsNullOrEmpty(id))
                    return true;
            }
        }

        if (slot.bagIds != null)
        {
            foreach (var id in slot.bagIds)
            {
                if (!string.IsNullOrEmpty(id))
                    return true;
            }
        }

        return false;
    }

    public void LoadFromSlot(CharacterSlotData slot)
    {
        _equipped.Clear();
        _bag.Clear();
        // A null slot leaves both the equipment and the bag empty.
        if (slot == null)
            return;

        if (slot.equippedIds != null)
        {
            for (int i = 0; i < slot.equippedIds.Length; i++)
            {
                var id = slot.equippedIds[i];
                if (string.IsNullOrEmpty(id))
                    continue;
                var item = ItemCatalog.CreateFromId(id);
                if (item == null)
                    continue;
                // Slot index matches EquipSlot ordinal if present.
                var destSlot = (EquipSlot)i;
                // An index that is not a defined slot, or an item that does not fit there, falls
                // back to the item's own slot. For example, a chest item saved at the Head index
                // lands in Chest and can overwrite an item loaded there earlier.
                if (Enum.IsDefined(typeof(EquipSlot), i) && FitsSlot(item, destSlot))
                    _equipped[destSlot] = item;
                else
                    _equipped[item.slot] = item;
            }
        }

        if (slot.bagIds != null)
        {
            foreach (var id in slot.bagIds)
            {
                if (string.IsNullOrEmpty(id))
                    continue;
                var item = ItemCatalog.CreateFromId(id);
                if (item != null)
                    _bag.Add(item);
            }
        }
    }

    public void PersistToActiveCharacter()
    {
        var session = GameSession.Instance;
        if (session == null || string.IsNullOrEmpty(session.ActiveCharacterId))
            return;
        var slot = CharacterRoster.Find(session.ActiveCharacterId);
        if (slot == null)
            return;

        // One entry per EquipSlot value, with "" for empty slots, so positions line up with the
        // index mapping in LoadFromSlot.
        int n = Enum.GetValues(typeof(EquipSlot)).Length;
        slot.equippedIds = new string[n];
        for (int i = 0; i < n; i++)
        {
            var item = Get((EquipSlot)i);
            slot.equippedIds[i] = item != null ? item.id : "";
        }

        var bagIds = new List<string>();
        foreach (var item in _bag)
        {
            // Null items and items without an id are not saved.
            if (item != null && !string.IsNullOrEmpty(item.id))
                bagIds.Add(item.id);
        }

        slot.bagIds = bagIds.ToArray();
        CharacterRoster.UpdateSlot(slot);
    }

    public bool TryAddToBag(ItemDef item, bool notify = true)
    {
        if (item == null || _bag.Count >= BagSlots)
            return false;
        _bag.Add(item);
        if (notify)
        {
            PersistToActiveCharacter();
            Changed?.Invoke();
        }

        return true;
    }

    public bool EquipFromBag(int bagIndex)
    {
        if (bagIndex < 0 || bagIndex >= _bag.Count)
            return false;
        var item = _bag[bagIndex];
        // Rings and trinkets can resolve to a different slot than their own. A null item resolves
        // to MainHand, but FitsSlot then rejects it.
        var target = ResolveEquipDestination(item);
        return TryEquipFromBagToSlot(bagIndex, target);
    }

    EquipSlot ResolveEquipDestination(ItemDef item)
    {
        if (item == null)
            return EquipSlot.MainHand;

        // Picks the first empty ring slot; when both are filled, Ring1 is replaced and its item
        // goes back to the bag.
        if (IsRing(item.slot))
        {
            if (Get(EquipSlot.Ring1) == null)
                return EquipSlot.Ring1;
            if (Get(EquipSlot.Ring2) == null)
                return EquipSlot.Ring2;
            return EquipSlot.Ring1;
        }

        if (IsTrinket(item.slot))
        {
            if (Get(EquipSlot.Trinket1) == null)
                return EquipSlot.Trinket1;
            if (Get(EquipSlot.Trinket2) == null)
                return EquipSlot.Trinket2;
            return EquipSlot.Trinket1;
        }

        return item.slot;
    }

    /// <summary>Equip bag item into an explicit slot (returns old item to bag).</summary>
    public bool TryEquipFromBagToSlot(int bagIndex, EquipSlot slot)
    {
        if (bagIndex < 0 || bagIndex >= _bag.Count)
            return false;
        var item = _bag[bagIndex];
        if (!FitsSlot(item, slot))
            return false;

        // The item is removed before the old one is added, so the bag count never grows. The old
        // item goes to the end of the bag, not to bagIndex.
        _bag.RemoveAt(bagIndex);
        var old = Get(slot);
        _equipped[slot] = item;
        if (old != null)
            _bag.Add(old);
        PersistToActiveCharacter();
        Changed?.Invoke();
        GetComponent<WeaponVisual>()?.Refresh();
        return true;
    }

    public bool UnequipToBag(EquipSlot slot)
    {
        var item = Get(slot);
        // With a full bag the unequip is refused and the item stays equipped.
        if (item == null || _bag.Count >= BagSlots)
            return false;
        _equipped.Remove(slot);
        _bag.Add(item);
        PersistToActiveCharacter();
        Changed?.Invoke();
        GetComponent<WeaponVisual>()?.Refresh();
        return true;
    }

    /// <summary>
    /// Does not check FitsSlot, so callers must pass a fitting slot; it also leaves WeaponVisual
    /// alone.
    /// </summary>
    void Equip(ItemDef item, EquipSlot slot, bool notify)
    {
        if (item == null)
            return;
        _equipped[slot] = item;
        if (notify)
        {
            PersistToActiveCharacter();
            Changed?.Invoke();
        }
    }
}
