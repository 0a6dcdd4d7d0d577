/*
 * Describes one binding as a device kind, plus a key or mouse button index and optional
 * Ctrl/Shift/Alt flags. It is stored as a serializable struct inside bind entries. Factory methods
 * build each kind. WasPressedThisFrame polls the Input System each frame, checking modifiers first
 * and then the device input. Label renders text such as Ctrl+Shift+Q, and TryCapture samples the
 * current frame to produce a new chord while rebinding. Whether extra held modifiers the chord
 * does not ask for are accepted is decided by HudCastModifiers.AllowsExtra.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

/// <summary>
/// Gombrendhez/görgőhöz rendelt beállítás: bármely billentyű + opcionális modifier (Ctrl/Shift/Alt),
/// vagy egy egér gomb / görgő irány.
/// </summary>
[Serializable]
public struct HudKeyChord
{
    public enum DeviceKind : byte
    {
        None = 0,
        Key = 1,
        MouseButton = 2,      // 0 left,1 right,2 middle,3 forward,4 back
        ScrollUp = 3,
        ScrollDown = 4,
    }

    public DeviceKind kind;
    public Key key;               // Keyboard.current.key  (kind == Key)
    /// <summary>
    /// Read only when kind is MouseButton. Values outside 0–4 never fire and are labelled plain
    /// Mouse.
    /// </summary>
    public int mouseButton;       // kind == MouseButton
    public bool ctrl;
    public bool shift;
    public bool alt;

    /// <summary>
    /// A default struct also has kind None (enum value 0), so an unset chord in saved data counts
    /// as empty.
    /// </summary>
    public static HudKeyChord None => new HudKeyChord { kind = DeviceKind.None };

    public static HudKeyChord OfKey(Key key, bool ctrl = false, bool shift = false, bool alt = false)
        => new HudKeyChord { kind = DeviceKind.Key, key = key, ctrl = ctrl, shift = shift, alt = alt };

    public static HudKeyChord OfMouse(int button, bool ctrl = false, bool shift = false, bool alt = false)
        => new HudKeyChord { kind = DeviceKind.MouseButton, mouseButton = button, ctrl = ctrl, shift = shift, alt = alt };

    public static HudKeyChord OfScroll(bool up, bool ctrl = false, bool shift = false, bool alt = false)
        => new HudKeyChord { kind = up ? DeviceKind.ScrollUp : DeviceKind.ScrollDown, ctrl = ctrl, shift = shift, alt = alt };

    public bool IsEmpty => kind == DeviceKind.None;

    /// <summary>Checks the current modifier state against the chord.</summary>
    public bool ModifiersMatch()
    {
        Keyboard kb = Keyboard.current;
        bool c = kb != null && (kb.leftCtrlKey.isPressed || kb.rightCtrlKey.isPressed);
        bool s = kb != null && (kb.leftShiftKey.isPressed || kb.rightShiftKey.isPressed);
        bool a = kb != null && (kb.leftAltKey.isPressed || kb.rightAltKey.isPressed);
        return ModifiersMatch(c, s, a);
    }

    /// <summary>
    /// Each required modifier must be held. Held modifiers the chord does not require count as
    /// extra. With no extras the match succeeds, otherwise AllowsExtra decides. Example: a chord
    /// for Q with ctrl=false while Ctrl is held gives extraC=true, so the result is
    /// AllowsExtra(true, false, false).
    /// </summary>
    public bool ModifiersMatch(bool c, bool s, bool a)
    {
        if (ctrl && !c) return false;
        if (shift && !s) return false;
        if (alt && !a) return false;
        bool extraC = !ctrl & c;
        bool extraS = !shift & s;
        bool extraA = !alt & a;
        if (!extraC && !extraS && !extraA) return true;
        return HudCastModifiers.AllowsExtra(extraC, extraS, extraA);
    }

    public bool WasPressedThisFrame()
    {
        if (kind == DeviceKind.None) return false;
        if (!ModifiersMatch()) return false;

        switch (kind)
        {
            case DeviceKind.Key:
                {
                    Keyboard kb = Keyboard.current;
                    // Key.None is rejected before the keyboard is indexed.
                    return kb != null && key != Key.None && kb[key].wasPressedThisFrame;
                }
            case DeviceKind.MouseButton:
                {
                    Mouse m = Mouse.current;
                    if (m == null) return false;
                    ButtonControl b = mouseButton switch
                    {
                        0 => m.leftButton,
                        1 => m.rightButton,
                        2 => m.middleButton,
                        3 => m.forwardButton,
                        4 => m.backButton,
                        _ => null
                    };
                    return b != null && b.wasPressedThisFrame;
                }
            case DeviceKind.ScrollUp:
                {
                    Mouse m = Mouse.current;
                    // Reads this frame's scroll delta, so every frame in which the wheel moves
                    // more than 0.1 upward counts as a press.
                    return m != null && m.scroll.ReadValue().y > 0.1f;
                }
            case DeviceKind.ScrollDown:
                {
                    Mouse m = Mouse.current;
                    return m != null && m.scroll.ReadValue().y < -0.1f;
                }
        }
        return false;
    }

    public string Label()
    {
        if (kind == DeviceKind.None) return "—";
        var parts = new System.Collections.Generic.List<string>();
        if (ctrl) parts.Add("Ctrl");
        if (shift) parts.Add("Shift");
        if (alt) parts.Add("Alt");
        // Modifiers always come first in Ctrl, Shift, Alt order and are joined with plus signs.
        // For example, shift=true with key Q gives Shift+Q.
        string main = kind switch
        {
            DeviceKind.Key => PrettyKey(key),
            DeviceKind.MouseButton => mouseButton switch { 0 => "Mouse1", 1 => "Mouse2", 2 => "Mouse3", 3 => "Mouse4", 4 => "Mouse5", _ => "Mouse" },
            DeviceKind.ScrollUp => "WheelUp",
            DeviceKind.ScrollDown => "WheelDown",
            _ => "?"
        };
        parts.Add(main);
        return string.Join("+", parts);
    }

    private static string PrettyKey(Key k)
    {
        string n = k.ToString();
        // Digit keys drop their prefix, so Digit1 shows as 1. Single-character names are
        // upper-cased, and any other name is shown as the enum name.
        if (n.StartsWith("Digit")) return n.Substring(5);
        if (n.Length == 1) return n.ToUpperInvariant();
        return n;
    }

    /// <summary>Sample current modifiers + first non-modifier valid input. Used when capturing a bind.</summary>
    public static bool TryCapture(out HudKeyChord chord)
    {
        chord = None;
        Keyboard kb = Keyboard.current;
        Mouse m = Mouse.current;
        bool c = kb != null && (kb.leftCtrlKey.isPressed || kb.rightCtrlKey.isPressed);
        bool s = kb != null && (kb.leftShiftKey.isPressed || kb.rightShiftKey.isPressed);
        bool a = kb != null && (kb.leftAltKey.isPressed || kb.rightAltKey.isPressed);

        // scroll first
        if (m != null)
        {
            // Mouse input wins over the keyboard, and scroll wins over buttons. Buttons are
            // checked left, right, middle, forward, back, so only the first hit in that order
            // becomes the chord.
            float sy = m.scroll.ReadValue().y;
            if (sy > 0.1f) { chord = OfScroll(true, c, s, a); return true; }
            if (sy < -0.1f) { chord = OfScroll(false, c, s, a); return true; }
            if (m.leftButton.wasPressedThisFrame) { chord = OfMouse(0, c, s, a); return true; }
            if (m.rightButton.wasPressedThisFrame) { chord = OfMouse(1, c, s, a); return true; }
            if (m.middleButton.wasPressedThisFrame) { chord = OfMouse(2, c, s, a); return true; }
            if (m.forwardButton.wasPressedThisFrame) { chord = OfMouse(3, c, s, a); return true; }
            if (m.backButton.wasPressedThisFrame) { chord = OfMouse(4, c, s, a); return true; }
        }

        if (kb != null)
        {
            foreach (var keyControl in kb.allKeys)
            {
                if (keyControl == null) continue;
                if (!keyControl.wasPressedThisFrame) continue;
                Key k = keyControl.keyCode;
                // ignore pure modifiers
                if (k == Key.LeftShift || k == Key.RightShift ||
                    k == Key.LeftCtrl || k == Key.RightCtrl ||
                    k == Key.LeftAlt || k == Key.RightAlt ||
                    k == Key.LeftMeta || k == Key.RightMeta)
                    continue;
                // The first qualifying key in allKeys order wins, combined with the modifier flags
                // sampled above. For example, holding Ctrl and pressing Q gives a Key chord Q with
                // ctrl=true.
                chord = OfKey(k, c, s, a);
                return true;
            }
        }

        // Returns false with chord None when nothing qualifying happened this frame, so a caller
        // can poll every frame until it succeeds.
        return false;
    }
}
