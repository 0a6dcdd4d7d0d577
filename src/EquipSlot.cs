/// <summary>
/// Equipment slot. Values are explicit and without gaps because Equipment saves gear by slot
/// number.
/// </summary>
public enum EquipSlot
{
    MainHand = 0,
    OffHand = 1,
    Wand = 2,
    Head = 3,
    Neck = 4,
    Chest = 5,
    Hands = 6,
    Legs = 7,
    Feet = 8,
    Ring1 = 9,
    Ring2 = 10,
    Trinket1 = 11,
    Trinket2 = 12
}
