/*
 * Maps held Ctrl/Shift/Alt combinations to cast redirects: to the caster or to one of five party
 * positions. The chord for each target is static and saved in PlayerPrefs under keys for one
 * character id. EnsureLoaded loads them once, taking the id from GameSession when none is bound.
 * ResolveRedirect, AllowsExtra and Save call it first. ResolveRedirect compares the chord held now
 * with those assignments, and GetPartyMember turns a party position into a Health from
 * BuildPartyList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Custom hotkey redirect: one modifier chord per redirect target.
/// Self = the caster; Party1..5 = entries of <see cref="BuildPartyList"/> in order.
/// </summary>
public static class HudCastModifiers
{
    /// <summary>
    /// Stored in PlayerPrefs as ints, None 0 then 1 to 7 in declared order, so reordering members
    /// changes the meaning of saved values.
    /// </summary>
    public enum ModChord : byte
    {
        None = 0,
        Ctrl,
        Shift,
        Alt,
        CtrlShift,
        CtrlAlt,
        ShiftAlt,
        CtrlShiftAlt
    }

    static string _characterId = "";
    static bool _loaded;

    /// <summary>
    /// These defaults match the fallbacks EnsureLoaded uses, so a character with nothing saved gets
    /// the same chords.
    /// </summary>
    public static ModChord Self    = ModChord.Shift;
    public static ModChord Party1  = ModChord.Ctrl;
    public static ModChord Party2  = ModChord.Alt;
    public static ModChord Party3  = ModChord.CtrlAlt;
    public static ModChord Party4  = ModChord.CtrlShift;
    public static ModChord Party5  = ModChord.ShiftAlt;

    public static void BindToCharacter(string characterId)
    {
        if (string.IsNullOrEmpty(characterId)) characterId = "default";
        // Rebinding the same loaded character does nothing. A new id forces a reload, replacing
        // the current static values.
        if (_loaded && _characterId == characterId) return;
        _characterId = characterId;
        _loaded = false;
        EnsureLoaded();
    }

    static string Pref(string key)
    {
        string slot = string.IsNullOrEmpty(_characterId) ? "default" : _characterId;
        // For example, character "abc" and key "P1" give "HudCast_abc_P1".
        return $"HudCast_{slot}_{key}";
    }

    public static void EnsureLoaded()
    {
        if (_loaded) return;
        if (string.IsNullOrEmpty(_characterId))
        {
            GameSession s = GameSession.Instance;
            _characterId = s != null && !string.IsNullOrEmpty(s.ActiveCharacterId)
                ? s.ActiveCharacterId
                : "default";
        }
        _loaded = true;
        // Saved ints are cast straight to ModChord; a value outside the enum gets the label "?"
        // from Label.
        Self   = (ModChord)PlayerPrefs.GetInt(Pref("Self"), (int)ModChord.Shift);
        Party1 = (ModChord)PlayerPrefs.GetInt(Pref("P1"), (int)ModChord.Ctrl);
        Party2 = (ModChord)PlayerPrefs.GetInt(Pref("P2"), (int)ModChord.Alt);
        Party3 = (ModChord)PlayerPrefs.GetInt(Pref("P3"), (int)ModChord.CtrlAlt);
        Party4 = (ModChord)PlayerPrefs.GetInt(Pref("P4"), (int)ModChord.CtrlShift);
        Party5 = (ModChord)PlayerPrefs.GetInt(Pref("P5"), (int)ModChord.ShiftAlt);
    }

    public static void Save()
    {
        // If nothing is loaded yet, EnsureLoaded replaces the static chords with the stored ones
        // before they are written back.
        EnsureLoaded();
        PlayerPrefs.SetInt(Pref("Self"),   (int)Self);
        PlayerPrefs.SetInt(Pref("P1"),     (int)Party1);
        PlayerPrefs.SetInt(Pref("P2"),     (int)Party2);
        PlayerPrefs.SetInt(Pref("P3"),     (int)Party3);
        PlayerPrefs.SetInt(Pref("P4"),     (int)Party4);
        PlayerPrefs.SetInt(Pref("P5"),     (int)Party5);
        PlayerPrefs.Save();
    }

    public static void ReadKeyboard(out bool ctrl, out bool shift, out bool alt)
    {
        // With no keyboard attached, all three flags are false.
        Keyboard k = Keyboard.current;
        ctrl  = k != null && (k.leftCtrlKey.isPressed || k.rightCtrlKey.isPressed);
        shift = k != null && (k.leftShiftKey.isPressed || k.rightShiftKey.isPressed);
        alt   = k != null && (k.leftAltKey.isPressed || k.rightAltKey.isPressed);
    }

    public static ModChord CurrentHeld()
    {
        ReadKeyboard(out bool c, out bool s, out bool a);
        // Larger combinations are tested first, so holding Ctrl+Shift yields CtrlShift rather than
        // Ctrl.
        if (c && s && a) return ModChord.CtrlShiftAlt;
        if (c && s) return ModChord.CtrlShift;
        if (c && a) return ModChord.CtrlAlt;
        if (s && a) return ModChord.ShiftAlt;
        if (c) return ModChord.Ctrl;
        if (s) return ModChord.Shift;
        if (a) return ModChord.Alt;
        return ModChord.None;
    }

    /// <returns>-1 = self, 0 = none, 1..5 = redirect party index</returns>
    public static int ResolveRedirect()
    {
        EnsureLoaded();
        ModChord held = CurrentHeld();
        // Self is tested before the parties in order, so if two targets share a chord, the earlier
        // one wins.
        if (held == ModChord.None) return 0;
        if (held == Self)   return -1;
        if (held == Party1) return 1;
        if (held == Party2) return 2;
        if (held == Party3) return 3;
        if (held == Party4) return 4;
        if (held == Party5) return 5;
        return 0;
    }

    public static bool IsCastModifierChord(ModChord chord)
    {
        // None never counts, even when a target is assigned None.
        if (chord == ModChord.None) return false;
        return chord == Self || chord == Party1 || chord == Party2 || chord == Party3
            || chord == Party4 || chord == Party5;
    }

    public static bool AllowsExtra(bool ctrl, bool shift, bool alt)
    {
        EnsureLoaded();
        // True for no modifiers or for an assigned chord. With the defaults, Ctrl+Shift+Alt is
        // assigned to no target, so it returns false.
        ModChord chord = ModFromFlags(ctrl, shift, alt);
        if (chord == ModChord.None) return true;
        return IsCastModifierChord(chord);
    }

    public static ModChord ModFromFlags(bool ctrl, bool shift, bool alt)
    {
        if (ctrl && shift && alt) return ModChord.CtrlShiftAlt;
        if (ctrl && shift) return ModChord.CtrlShift;
        if (ctrl && alt) return ModChord.CtrlAlt;
        if (shift && alt) return ModChord.ShiftAlt;
        if (ctrl) return ModChord.Ctrl;
        if (shift) return ModChord.Shift;
        if (alt) return ModChord.Alt;
        return ModChord.None;
    }

    public static string Label(ModChord c)
    {
        return c switch
        {
            ModChord.None       => "—",
            ModChord.Ctrl       => "Ctrl",
            ModChord.Shift      => "Shift",
            ModChord.Alt        => "Alt",
            ModChord.CtrlShift  => "Ctrl+Shift",
            ModChord.CtrlAlt    => "Ctrl+Alt",
            ModChord.ShiftAlt   => "Shift+Alt",
            ModChord.CtrlShiftAlt => "Ctrl+Shift+Alt",
            _                   => "?"
        };
    }

    /// <summary>Party list (self first, then TeamMembers sorted by name) for target resolution.</summary>
    public static List<Health> BuildPartyList(GameObject self)
    {
        // The 5 is only an initial capacity. Self comes first, and only if it has a Health, which
        // is included even if dead.
        List<Health> list = new List<Health>(5);
        if (self == null) return list;
        TeamMember teamSelf = self.GetComponent<TeamMember>();
        Health hSelf = self.GetComponent<Health>();
        if (hSelf != null) list.Add(hSelf);

        var members = new List<Health>();
        // This overload skips inactive objects.
        TeamMember[] all = UnityEngine.Object.FindObjectsByType<TeamMember>(FindObjectsSortMode.None);
        for (int i = 0; i < all.Length; i++)
        {
            TeamMember m = all[i];
            if (m == null || m.gameObject == self) continue;
            // If self has no TeamMember, members of every team are included.
            if (teamSelf != null && m.team != teamSelf.team) continue;
            Health h = m.GetComponent<Health>();
            if (h == null || h.IsDead) continue;
            members.Add(h);
        }
        // Ordinal comparison puts uppercase before lowercase, so "Zed" sorts before "amy"; a null
        // displayName falls back to the GameObject name.
        members.Sort((a, b) =>
        {
            string an = a.GetComponent<TeamMember>()?.displayName ?? a.name;
            string bn = b.GetComponent<TeamMember>()?.displayName ?? b.name;
            return string.CompareOrdinal(an, bn);
        });
        list.AddRange(members);
        return list;
    }

    /// <summary>
    /// Index 1 returns the first entry, which is self's Health when it has one. The list is rebuilt
    /// on every call, and an out-of-range index gives null.
    /// </summary>
    public static Health GetPartyMember(GameObject self, int index1Based)
    {
        if (index1Based < 1) return null;
        List<Health> list = BuildPartyList(self);
        int idx = index1Based - 1;
        return idx >= 0 && idx < list.Count ? list[idx] : null;
    }
}
