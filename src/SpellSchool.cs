/// <summary>
/// Damage school. Physical is the default (0), so items that never set a school deal physical
/// damage.
/// </summary>
public enum SpellSchool
{
    Physical = 0,
    None,
    Frost,
    Arcane,
    Holy
}
