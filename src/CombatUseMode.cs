/// <summary>When an ability may be used relative to the combat state.</summary>
public enum CombatUseMode
{
    Always,
    InCombatOnly,
    OutOfCombatOnly
}
