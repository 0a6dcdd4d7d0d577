using UnityEngine;

/// <summary>
/// Colours and sizes of the canvas HUD. Declared with the members its callers use; the canvas HUD
/// issue writes it.
/// </summary>
public class HudTheme
{
    public static HudTheme Current { get; } = new HudTheme();

    public Color panelBg;
    public Color barBg;
    public Color accent;
    public Color textPrimary;
    public Color textMuted;
    public Color slotBg;
    public Color slotEmpty;
    public Color cdOverlay;
    public Color gcdOverlay;
    public Color oomTint;
    public Color editHighlight;
    public float slotSize;
    public float slotGap;
}
