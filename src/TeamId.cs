/// <summary>Side a unit is on, as targeting and AI see it.</summary>
public enum TeamId
{
    Player,
    Ally,
    Enemy
}
