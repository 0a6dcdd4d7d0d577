/*
 * Maps each PlayerClass to a display name, role flags, a ClassRole and a visual kit, without
 * keeping any state.
 */
using UnityEngine;

public static class PlayerClassInfo
{
    public static string DisplayName(PlayerClass c) => c switch
    {
        PlayerClass.Dps => "Frost Mage",
        PlayerClass.Healer => "Holy Priest",
        PlayerClass.Melee => "Warrior",
        PlayerClass.Rogue => "Rogue",
        PlayerClass.Paladin => "Paladin",
        PlayerClass.Warlock => "Warlock",
        _ => c.ToString()
    };

    public static bool IsPlayable(PlayerClass c) =>
        c == PlayerClass.Dps || c == PlayerClass.Healer || c == PlayerClass.Melee;

    public static bool IsHealerRole(PlayerClass c) => c == PlayerClass.Healer || c == PlayerClass.Paladin;

    public static bool IsMeleeDps(PlayerClass c) => c == PlayerClass.Melee || c == PlayerClass.Rogue;

    public static bool IsRangedDps(PlayerClass c) => c == PlayerClass.Dps || c == PlayerClass.Warlock;

    public static ClassRole ToRole(PlayerClass c) =>
        IsHealerRole(c) ? ClassRole.Healer : ClassRole.Dps;

    /// <summary>
    /// Only Healer gets AllyHealer, which FileFor resolves to wizard.glb; every other class gets
    /// PlayerDps and so the soldier model.
    /// </summary>
    public static UnitVisual.Kit VisualKit(PlayerClass c) => c switch
    {
        PlayerClass.Healer => UnitVisual.Kit.AllyHealer,
        PlayerClass.Melee => UnitVisual.Kit.PlayerDps,
        _ => UnitVisual.Kit.PlayerDps
    };
}
