/*
 * Draws IMGUI primitives: solid rectangles made by tinting one shared 1x1 white texture through
 * GUI.color, and bold, word-wrapped labels with a one-pixel outline. Both draw with GUI calls, so
 * they belong inside OnGUI.
 */
using UnityEngine;

/// <summary>Shared IMGUI helpers for player and admin UI.</summary>
public static class GuiUtil
{
    static Texture2D _white;

    public static Texture2D White
    {
        get
        {
            // The texture is created on first use and again if it has been destroyed.
            if (_white == null)
            {
                _white = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                _white.SetPixel(0, 0, Color.white);
                // The texture is uploaded and its CPU copy dropped; HideAndDontSave keeps it out
                // of the scene, so it is not saved or unloaded with it.
                _white.Apply(false, true);
                _white.hideFlags = HideFlags.HideAndDontSave;
            }

            return _white;
        }
    }

    public static void DrawRect(Rect rect, Color color)
    {
        var old = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(rect, White);
        // Restoring the prior tint keeps later GUI drawing from inheriting this color.
        GUI.color = old;
    }

    public static void LabelOutlined(Rect rect, string text, int fontSize, TextAnchor align, Color textColor, Color outline)
    {
        // IMGUI has no text outline, so the outline color is drawn offset in 4 directions
        // and the main color is drawn on top.
        var outStyle = new GUIStyle(GUI.skin.label)
        {
            alignment = align,
            fontSize = fontSize,
            fontStyle = FontStyle.Bold,
            wordWrap = true
        };
        // The style is a fresh copy of the skin's label on each call, so changing its colors
        // leaves the shared skin untouched.
        outStyle.normal.textColor = outline;
        GUI.Label(new Rect(rect.x - 1, rect.y, rect.width, rect.height), text, outStyle);
        GUI.Label(new Rect(rect.x + 1, rect.y, rect.width, rect.height), text, outStyle);
        GUI.Label(new Rect(rect.x, rect.y - 1, rect.width, rect.height), text, outStyle);
        GUI.Label(new Rect(rect.x, rect.y + 1, rect.width, rect.height), text, outStyle);
        outStyle.normal.textColor = textColor;
        GUI.Label(rect, text, outStyle);
    }
}
