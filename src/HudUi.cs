using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builders for the canvas HUD's uGUI pieces. Each piece is a named child of its parent (callers
/// find it again by name: "Bg", "Title", "Btn", ...). Images and texts cover their parent; a
/// stretched image is a panel background and takes the pointer, other pieces let it through.
/// </summary>
public static class HudUi
{
    static Sprite _white;

    /// <summary>A plain white sprite, tinted by each image's colour.</summary>
    public static Sprite WhiteSprite
    {
        get
        {
            if (_white == null)
                _white = Sprite.Create(GuiUtil.White, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
            return _white;
        }
    }

    /// <summary>An empty rect child, centred in its parent at the default size.</summary>
    public static RectTransform Root(RectTransform parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = go.GetComponent<RectTransform>();
        rt.SetParent(parent, false);
        return rt;
    }

    /// <summary>Makes the rect cover its parent exactly.</summary>
    public static void Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
    }

    public static Image Image(RectTransform parent, string name, Color color, bool stretch = false)
    {
        RectTransform rt = Root(parent, name);
        Stretch(rt);
        var img = rt.gameObject.AddComponent<Image>();
        img.sprite = WhiteSprite;
        img.color = color;
        img.raycastTarget = stretch;
        return img;
    }

    public static Text Text(RectTransform parent, string name, string text, int fontSize, Color color,
                            TextAnchor anchor, bool stretch)
    {
        RectTransform rt = Root(parent, name);
        Stretch(rt);
        var t = rt.gameObject.AddComponent<Text>();
        t.text = text;
        t.fontSize = fontSize;
        t.color = color;
        t.alignment = anchor;
        t.raycastTarget = stretch;
        return t;
    }

    /// <summary>A text field on a dark background, with its "Text" and "Placeholder" children.</summary>
    public static InputField Input(RectTransform parent, string name, string placeholder)
    {
        Image bg = Image(parent, name, new Color(0f, 0f, 0f, 0.6f), true);
        RectTransform rt = bg.rectTransform;
        var field = rt.gameObject.AddComponent<InputField>();
        field.targetGraphic = bg;
        Text hint = Text(rt, "Placeholder", placeholder, 12, HudTheme.Current.textMuted, TextAnchor.MiddleLeft, false);
        Text value = Text(rt, "Text", "", 12, HudTheme.Current.textPrimary, TextAnchor.MiddleLeft, false);
        hint.rectTransform.offsetMin = value.rectTransform.offsetMin = new Vector2(6f, 0f);
        hint.rectTransform.offsetMax = value.rectTransform.offsetMax = new Vector2(-6f, 0f);
        field.placeholder = hint;
        field.textComponent = value;
        return field;
    }

    /// <summary>A button on a coloured image, its caption in the "Label" child.</summary>
    public static Button Button(RectTransform parent, string name, string label, Color color, Action onClick)
    {
        Image bg = Image(parent, name, color, true);
        var button = bg.gameObject.AddComponent<Button>();
        button.targetGraphic = bg;
        if (onClick != null)
            button.onClick.AddListener(() => onClick());
        Text(bg.rectTransform, "Label", label, 12, HudTheme.Current.textPrimary, TextAnchor.MiddleCenter, false);
        return button;
    }
}
