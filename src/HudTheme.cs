using UnityEngine;

/// <summary>
/// Colours and sizes of the canvas HUD, read by every Hud* builder. One shared theme; a slot is
/// slotSize square with slotGap between slots.
/// </summary>
public class HudTheme
{
    public static HudTheme Current { get; } = new HudTheme();

    public Color panelBg = new Color(0.05f, 0.06f, 0.09f, 0.82f);
    public Color barBg = new Color(0.04f, 0.04f, 0.06f, 0.7f);
    public Color accent = new Color(1f, 0.85f, 0.45f);
    public Color textPrimary = new Color(0.95f, 0.95f, 0.97f);
    public Color textMuted = new Color(0.7f, 0.72f, 0.78f);
    public Color slotBg = new Color(0.14f, 0.13f, 0.12f, 0.95f);
    public Color slotEmpty = new Color(0.2f, 0.2f, 0.22f, 0.5f);
    public Color cdOverlay = new Color(0f, 0f, 0f, 0.65f);
    public Color gcdOverlay = new Color(0f, 0f, 0f, 0.4f);
    public Color oomTint = new Color(0.15f, 0.25f, 0.7f, 0.5f);
    public Color editHighlight = new Color(1f, 0.85f, 0.2f, 0.3f);
    public float slotSize = 40f;
    public float slotGap = 4f;
}
