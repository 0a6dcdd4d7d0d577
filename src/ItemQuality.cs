/// <summary>Item rarity, from grey to purple.</summary>
public enum ItemQuality
{
    Poor,
    Common,
    Uncommon,
    Rare,
    Epic
}
