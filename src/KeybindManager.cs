/*
 * Keeps one key chord per game action for the current character: built-in defaults first, then
 * values stored in PlayerPrefs laid over them. Every public read or write goes through
 * EnsureLoaded, which picks a character id on first use and loads once. BindToCharacter switches
 * character and forces a reload. Set and the reset methods change the in-memory table and write
 * the affected actions straight back under character-specific pref keys. Chord tests the keyboard
 * for the bound key and modifiers and builds a display label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>Central rebindable action bindings (persisted; loaded on character select).</summary>
public static class KeybindManager
{
    /// <summary>
    /// Holds one entry per Action once loaded, because ApplyDefaults fills every enum member.
    /// </summary>
    static readonly Dictionary<Action, Chord> Binds = new Dictionary<Action, Chord>();
    /// <summary>
    /// False until the table is loaded for _characterId; clearing it makes the next EnsureLoaded
    /// reload.
    /// </summary>
    static bool _loaded;
    /// <summary>
    /// Empty means no character is chosen yet, and EnsureLoaded then takes the session's active
    /// character or "default". It is part of every pref key, so changing it points reads and writes
    /// at another character's binds.
    /// </summary>
    static string _characterId = "";

    public static string CharacterId => _characterId;

    /// <summary>Load saved binds for a character and cache them. Call on character select.</summary>
    public static void BindToCharacter(string characterId)
    {
        if (string.IsNullOrEmpty(characterId))
            characterId = "default";
        // Selecting the character already loaded keeps the cached table; a different id reloads
        // defaults plus that character's saved prefs.
        if (_loaded && _characterId == characterId)
            return;
        _characterId = characterId;
        _loaded = false;
        EnsureLoaded();
    }

    public static void EnsureLoaded()
    {
        if (_loaded)
            return;
        if (string.IsNullOrEmpty(_characterId))
        {
            GameSession gs = GameSession.Instance;
            _characterId = gs != null && !string.IsNullOrEmpty(gs.ActiveCharacterId)
                ? gs.ActiveCharacterId
                : "default";
        }
        // The flag is raised before defaults and Load run, so a call that reaches here while they
        // run returns at once. Defaults go in first, so an action with no saved pref keeps its
        // default.
        _loaded = true;
        ApplyDefaults();
        Load();
    }

    /// <summary>
    /// Overwrites every Action member. ResetToDefaults indexes Binds for each enum value
    /// afterwards, so a new Action needs a default here or that lookup throws.
    /// </summary>
    public static void ApplyDefaults()
    {
        // ---------- Damage ----------
        Binds[Action.DpsBolt] = Chord.Of(Key.Q);
        Binds[Action.DpsLance] = Chord.Of(Key.Digit1);
        Binds[Action.DpsNova] = Chord.Of(Key.Digit2);
        Binds[Action.DpsSnare] = Chord.Of(Key.E);
        Binds[Action.DpsKick] = Chord.Of(Key.R);
        Binds[Action.DpsPoly] = Chord.Of(Key.F);
        Binds[Action.DpsTrinket] = Chord.Of(Key.T);

        // ---------- Healer ----------
        Binds[Action.HealFlash] = Chord.Of(Key.Q);
        Binds[Action.HealWand] = Chord.Of(Key.C);
        Binds[Action.HealStun] = Chord.Of(Key.Digit1);
        Binds[Action.HealRenew] = Chord.Of(Key.E);
        Binds[Action.HealCleanse] = Chord.Of(Key.R);
        Binds[Action.HealTrinket] = Chord.Of(Key.T);

        // ---------- Melee ----------
        Binds[Action.MeleeStrike] = Chord.Of(Key.Q);
        Binds[Action.MeleeSlam] = Chord.Of(Key.Digit1);
        Binds[Action.MeleeWhirl] = Chord.Of(Key.Digit2);
        Binds[Action.MeleeHamstring] = Chord.Of(Key.E);
        Binds[Action.MeleeKick] = Chord.Of(Key.R);
        Binds[Action.MeleeStun] = Chord.Of(Key.F);
        Binds[Action.MeleeTrinket] = Chord.Of(Key.T);

        // ---------- Shared ----------
        Binds[Action.AutoAttack] = Chord.Of(Key.Z);
        Binds[Action.MeleeCharge] = Chord.Of(Key.C);
    }

    /// <summary>Actions that belong to a class (for class-scoped reset).</summary>
    public static IEnumerable<Action> ActionsForClass(PlayerClass cls)
    {
        // AutoAttack is yielded for every class, so any class reset also resets it. The default
        // branch covers every class other than Healer and Melee and also yields HealWand.
        yield return Action.AutoAttack;
        switch (cls)
        {
            case PlayerClass.Healer:
                yield return Action.HealWand;
                yield return Action.HealFlash;
                yield return Action.HealStun;
                yield return Action.HealRenew;
                yield return Action.HealCleanse;
                yield return Action.HealTrinket;
                break;
            case PlayerClass.Melee:
                yield return Action.MeleeStrike;
                yield return Action.MeleeSlam;
                yield return Action.MeleeWhirl;
                yield return Action.MeleeHamstring;
                yield return Action.MeleeCharge;
                yield return Action.MeleeKick;
                yield return Action.MeleeStun;
                yield return Action.MeleeTrinket;
                break;
            default:
                yield return Action.HealWand;
                yield return Action.DpsBolt;
                yield return Action.DpsLance;
                yield return Action.DpsNova;
                yield return Action.DpsSnare;
                yield return Action.DpsKick;
                yield return Action.DpsPoly;
                yield return Action.DpsTrinket;
                break;
        }
    }

    public static bool BelongsToClass(Action action, PlayerClass cls)
    {
        foreach (Action a in ActionsForClass(cls))
            if (a == action) return true;
        return false;
    }

    public static Chord Get(Action action)
    {
        EnsureLoaded();
        // A missing entry yields a default Chord with no modifiers.
        if (!Binds.TryGetValue(action, out Chord c))
            return default;
        return c;
    }

    public static void Set(Action action, Chord chord)
    {
        EnsureLoaded();
        Binds[action] = chord;
        SaveOne(action, chord);
    }

    public static bool Pressed(Action action)
    {
        EnsureLoaded();
        Keyboard kb = Keyboard.current;
        if (kb == null)
            return false;
        // A missing keyboard counts as not pressed.
        return Get(action).WasPressedThisFrame(kb);
    }

    public static string Label(Action action)
    {
        return Get(action).Label();
    }

    /// <summary>Reset every action to defaults and save.</summary>
    public static void ResetToDefaults()
    {
        EnsureLoaded();
        ApplyDefaults();
        // Writes every action, so the stored prefs match the defaults even for actions that were
        // never saved before.
        foreach (Action a in Enum.GetValues(typeof(Action)))
            SaveOne(a, Binds[a]);
    }

    /// <summary>Reset only actions belonging to a class and save.</summary>
    public static void ResetClassDefaults(PlayerClass cls)
    {
        EnsureLoaded();
        // Takes a snapshot, resets everything, then copies back the entries outside the class. For
        // a Healer reset, HealFlash returns to Q while a customised MeleeStrike is restored
        // unchanged. Only the class's actions, AutoAttack included, are written to prefs.
        Dictionary<Action, Chord> keep = new Dictionary<Action, Chord>(Binds);
        ApplyDefaults();
        foreach (KeyValuePair<Action, Chord> kv in keep)
            if (!BelongsToClass(kv.Key, cls))
                Binds[kv.Key] = kv.Value;
        foreach (Action a in ActionsForClass(cls))
            SaveOne(a, Binds[a]);
    }

    static void Load()
    {
        foreach (Action a in Enum.GetValues(typeof(Action)))
        {
            string key = Pref(a);
            // With no per-character entry, the older key without a character id is tried, e.g.
            // KB_DpsBolt_key instead of KB_default_DpsBolt_key. A found value is copied and saved
            // under the new key, so later loads for this character take the normal path. With
            // neither key present the default stays.
            if (!PlayerPrefs.HasKey(key + "key"))
            {
                // Migrate legacy KB_ binds once
                string legacy = "KB_" + a + "_";
                if (PlayerPrefs.HasKey(legacy + "key"))
                {
                    Binds[a] = new Chord
                    {
                        key = (Key)PlayerPrefs.GetInt(legacy + "key", (int)Key.None),
                        ctrl = PlayerPrefs.GetInt(legacy + "ctrl", 0) == 1,
                        shift = PlayerPrefs.GetInt(legacy + "shift", 0) == 1,
                        alt = PlayerPrefs.GetInt(legacy + "alt", 0) == 1
                    };
                    SaveOne(a, Binds[a]);
                }
                continue;
            }
            // Missing sub-keys fall back to no key and no modifiers; each modifier is stored as 1
            // for held.
            Binds[a] = new Chord
            {
                key = (Key)PlayerPrefs.GetInt(key + "key", (int)Key.None),
                ctrl = PlayerPrefs.GetInt(key + "ctrl", 0) == 1,
                shift = PlayerPrefs.GetInt(key + "shift", 0) == 1,
                alt = PlayerPrefs.GetInt(key + "alt", 0) == 1
            };
        }
    }

    static void SaveOne(Action a, Chord c)
    {
        string key = Pref(a);
        PlayerPrefs.SetInt(key + "key", (int)c.key);
        PlayerPrefs.SetInt(key + "ctrl", c.ctrl ? 1 : 0);
        PlayerPrefs.SetInt(key + "shift", c.shift ? 1 : 0);
        PlayerPrefs.SetInt(key + "alt", c.alt ? 1 : 0);
        // Flushes on every call, so a full reset writes to storage once per action.
        PlayerPrefs.Save();
    }

    static string Pref(Action a)
    {
        // The key uses the action's enum name, not its number. For character "default" and DpsBolt
        // the prefix is KB_default_DpsBolt_, followed by key, ctrl, shift or alt. Renaming an
        // Action member leaves its saved bind under the old name.
        return "KB_" + _characterId + "_" + a + "_";
    }

    /// <summary>A key plus required modifiers.</summary>
    [Serializable]
    public struct Chord
    {
        public Key key;
        public bool ctrl;
        public bool shift;
        public bool alt;

        public static Chord Of(Key key, bool ctrl = false, bool shift = false, bool alt = false)
        {
            return new Chord { key = key, ctrl = ctrl, shift = shift, alt = alt };
        }

        public bool WasPressedThisFrame(Keyboard kb)
        {
            if (kb == null || key == Key.None)
                return false;
            // Only the main key needs a fresh press this frame; modifiers just have to be held, so
            // holding Ctrl and then tapping Q fires Ctrl+Q.
            if (!kb[key].wasPressedThisFrame)
                return false;
            return ModifiersMatch(kb);
        }

        public bool ModifiersMatch(Keyboard kb)
        {
            bool ctrlDown = kb.leftCtrlKey.isPressed || kb.rightCtrlKey.isPressed;
            bool shiftDown = kb.leftShiftKey.isPressed || kb.rightShiftKey.isPressed;
            bool altDown = kb.leftAltKey.isPressed || kb.rightAltKey.isPressed;
            if (ctrl && !ctrlDown)
                return false;
            if (shift && !shiftDown)
                return false;
            if (alt && !altDown)
                return false;
            // All required modifiers are down at this point, and any other held modifier is extra.
            // With no extras the chord matches. Otherwise HudCastModifiers.AllowsExtra decides
            // from the full modifier state, e.g. a plain Q pressed while Shift is held.
            bool extraCtrl = !ctrl && ctrlDown;
            bool extraShift = !shift && shiftDown;
            bool extraAlt = !alt && altDown;
            if (!extraCtrl && !extraShift && !extraAlt)
                return true;
            return HudCastModifiers.AllowsExtra(ctrlDown, shiftDown, altDown);
        }

        public string Label()
        {
            if (key == Key.None)
                return "—";
            List<string> parts = new List<string>();
            if (ctrl)
                parts.Add("Ctrl");
            if (shift)
                parts.Add("Shift");
            if (alt)
                parts.Add("Alt");
            parts.Add(PrettyKey(key));
            // Modifiers come in a fixed Ctrl, Shift, Alt order before the key, so Ctrl+Digit1
            // shows as Ctrl+1.
            return string.Join("+", parts);
        }

        static string PrettyKey(Key k)
        {
            string s = k.ToString();
            // Digit keys drop their prefix (Digit2 becomes 2), and single-character names are
            // upper-cased.
            if (s.StartsWith("Digit"))
                return s.Substring(5);
            if (s.Length == 1)
                return s.ToUpperInvariant();
            return s;
        }
    }

    public enum Action
    {
        DpsBolt = 0,
        DpsLance = 1,
        DpsNova = 2,
        DpsSnare = 3,
        DpsKick = 4,
        DpsPoly = 5,
        DpsTrinket = 6,
        HealFlash = 7,
        HealWand = 8,
        HealStun = 9,
        HealRenew = 10,
        HealCleanse = 11,
        HealTrinket = 12,
        MeleeStrike = 13,
        MeleeSlam = 14,
        MeleeWhirl = 15,
        MeleeHamstring = 16,
        MeleeKick = 17,
        MeleeStun = 18,
        MeleeTrinket = 19,
        AutoAttack = 20,
        MeleeCharge = 21,
    }
}
