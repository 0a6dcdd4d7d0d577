/// <summary>Role a unit plays in a fight, used by AI and unit frames.</summary>
public enum ClassRole
{
    Dps,
    Healer,
    Enemy,
    Player
}
