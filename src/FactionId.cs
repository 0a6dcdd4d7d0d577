/// <summary>Faction a character fights for; saved as an int.</summary>
public enum FactionId
{
    Dawn = 0,
    Dusk = 1
}
