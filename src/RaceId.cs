/// <summary>Playable race; saved as an int. Human belongs to Dawn, Orc to Dusk.</summary>
public enum RaceId
{
    Human = 0,
    Orc = 1
}
