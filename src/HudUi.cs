using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builders for the canvas HUD's uGUI pieces. Declared with the members its callers use; the
/// canvas HUD issue writes it.
/// </summary>
public static class HudUi
{
    public static Sprite WhiteSprite => null;

    public static RectTransform Root(RectTransform parent, string name)
    {
        return null;
    }

    public static void Stretch(RectTransform rt)
    {
    }

    public static Image Image(RectTransform parent, string name, Color color, bool stretch = false)
    {
        return null;
    }

    public static Text Text(RectTransform parent, string name, string text, int fontSize, Color color,
                            TextAnchor anchor, bool stretch)
    {
        return null;
    }

    public static InputField Input(RectTransform parent, string name, string placeholder)
    {
        return null;
    }

    public static Button Button(RectTransform parent, string name, string label, Color color, Action onClick)
    {
        return null;
    }
}
