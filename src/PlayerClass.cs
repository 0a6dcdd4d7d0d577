/// <summary>
/// Character class. Saves store it as an int, where -1 means "none", so no member is -1.
/// </summary>
public enum PlayerClass
{
    Dps = 0,      // Frost Mage
    Melee = 1,    // Warrior
    Healer = 2,   // Holy Priest
    Rogue = 3,
    Paladin = 4,
    Warlock = 5,

    /// <summary>The Frost Mage under its class name; the same value as Dps.</summary>
    Mage = Dps
}
