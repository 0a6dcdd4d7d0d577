/*
 * Holds one ability's identity, HUD look and combat-state rule, and makes its icon sprite when
 * constructed; IsAllowedInCombatState turns CombatUse into a yes or no for a given combat state.
 */
using UnityEngine;

[System.Serializable]
public class AbilityDefinition
{
    public string Id;
    public string DisplayName;
    public string ShortLabel;
    public string Description;
    public PlayerClass Class;
    public KeybindManager.Action CombatAction;
    public SpellSchool School;
    public Color Accent = new Color(0.45f, 0.7f, 1f);
    public Sprite Icon;
    public CombatUseMode CombatUse;

    public AbilityDefinition(string id, string displayName, string shortLabel,
        PlayerClass cls, KeybindManager.Action action, SpellSchool school, Color accent,
        CombatUseMode combatUse = CombatUseMode.Always, string description = null)
    {
        Id = id;
        DisplayName = displayName;
        ShortLabel = shortLabel;
        // A null description falls back to the display name, so a tooltip shows the name instead
        // of nothing.
        Description = description ?? displayName;
        Class = cls;
        CombatAction = action;
        School = school;
        Accent = accent;
        CombatUse = combatUse;
        // Building a definition fetches or draws its sprite through the icon cache keyed by id.
        Icon = AbilityIconFactory.GetOrCreate(id, shortLabel, accent);
    }

    public bool IsAllowedInCombatState(bool inCombat)
    {
        switch (CombatUse)
        {
            case CombatUseMode.InCombatOnly:
                return inCombat;
            case CombatUseMode.OutOfCombatOnly:
                return !inCombat;
            // Always, and any other mode value, allows use regardless of combat.
            default:
                return true;
        }
    }
}
