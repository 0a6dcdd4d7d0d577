using UnityEngine;

/// <summary>
/// Combat range rules: melee swings are 5 yards, and spells
/// (ranged nukes, heals, dispel) have a 40 yard range. Charge closes a gap
/// of up to 20 yards.
/// </summary>
public static class CombatRanges
{
    public const float Melee = 5f;
    public const float Charge = 20f;
    public const float Spell = 40f;
    public const float Wand = 40f;
    public const float AoENova = 10f;
    public const float Interact = 5f;

    // A little slack so a swing started from effectively touching distance
    // isn't rejected by floating-point jitter right at exactly 5.0.
    public const float MeleeSlop = 0.25f;

    public static bool InRange(Vector3 from, Vector3 to, float range)
    {
        return Vector3.Distance(from, to) <= range + MeleeSlop;
    }

    public static bool InMelee(Vector3 from, Vector3 to)
    {
        return InRange(from, to, Melee);
    }

    public static bool InSpell(Vector3 from, Vector3 to)
    {
        return InRange(from, to, Spell);
    }
}
