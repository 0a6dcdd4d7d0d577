using UnityEngine;

/// <summary>
/// A class's second bar beside health (mana, warpath): what the HUD draws and abilities spend.
/// </summary>
public interface ISecondaryResource
{
    float Current { get; }
    float Max { get; }
    float Normalized { get; }
    string DisplayName { get; }
    Color FillColor { get; }

    bool Has(float cost);
    bool TrySpend(float cost);
}
