/// <summary>Kind of weapon an item is; None for armour and jewellery.</summary>
public enum WeaponKind
{
    None = 0,
    Sword,
    Staff,
    Wand
}
