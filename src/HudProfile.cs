/*
 * Keeps one HUD profile per character in a JSON file under the persistent data path. The profile
 * loads lazily on first access or when a character is bound, and Save writes it back after each
 * change. Loading prefers the character's own file, then a shared older layout copied into that
 * file, and otherwise a built-in default. GetPanel and EnsureClassLoadout repair panels and binds
 * on demand, restocking the main bar when it holds abilities the class cannot use. The same file
 * defines a single lazily built spell tooltip and the spellbook panel, whose entries drag an
 * ability through HudDragGhost onto the action slot under the pointer.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

// =============================================================================
// HudProfile — on-disk loadouts per character.
// First time a character opens, migrate the legacy shared layout or build the default and save it.
// Once saved, their personal layout is restored forever.
// =============================================================================

public static class HudProfile
{
    /// <summary>
    /// Null until the first load. Every loader replaces it wholesale rather than merging into it.
    /// </summary>
    static HudProfileData _current;

    public static HudProfileData Current
    {
        get
        {
            // First access runs a full load, which can create and save a default file, so merely
            // reading Current may write to disk.
            if (_current == null)
                LoadForCharacter(ResolveCharacterId());
            return _current;
        }
    }

    public static string CharacterId => _characterId;

    public static bool ShowSlotKeyLabels
    {
        get => Current.showSlotKeyLabels;
        set
        {
            // Saves only on an actual change, so assigning the same value again does not rewrite
            // the file.
            if (Current.showSlotKeyLabels == value)
                return;
            Current.showSlotKeyLabels = value;
            Save();
        }
    }

    /// <summary>Called when entering world / character select picks a hero.</summary>
    public static void BindToCharacter(string characterId)
    {
        if (string.IsNullOrEmpty(characterId))
            characterId = "default";

        // Binding the same character again keeps the in-memory profile, including unsaved edits,
        // instead of reloading from disk.
        if (_current != null && _characterId == characterId)
            return; // already loaded — never overwrite saved UI

        LoadForCharacter(characterId);
    }

    /// <summary>
    /// Empty until a load runs. LoadForCharacter stores the resolved id here, and Save derives its
    /// file path from it.
    /// </summary>
    static string _characterId = "";

    static string ResolveCharacterId()
    {
        // The session's active character wins over the last loaded id, so a lazy load after a
        // character switch follows the session.
        var gs = GameSession.Instance;
        if (gs != null && !string.IsNullOrEmpty(gs.ActiveCharacterId))
            return gs.ActiveCharacterId;
        if (!string.IsNullOrEmpty(_characterId))
            return _characterId;
        return "default";
    }

    static string PathFor(string characterId)
    {
        // The id goes into the file name unchanged. For example, id hero1 maps to
        // HudChar_hero1.json.
        return Path.Combine(Application.persistentDataPath, "HudChar_" + characterId + ".json");
    }

    public static void LoadForCharacter(string characterId)
    {
        // Null or empty ids become default before the path is built, matching BindToCharacter.
        _characterId = string.IsNullOrEmpty(characterId) ? "default" : characterId;
        var path = PathFor(_characterId);

        if (File.Exists(path))
        {
            try
            {
                _current = JsonUtility.FromJson<HudProfileData>(File.ReadAllText(path));
                if (_current != null)
                {
                    // The id and name are overwritten after parsing, so a copied or renamed file
                    // still reports the character it was loaded for.
                    _current.characterId = _characterId;
                    _current.name = "World";
                    // Older files may lack the enemy frame or swing panel. These are appended in
                    // memory only and are not saved here.
                    EnsureEnemyPanel();
                    return; // user already has a personal layout
                }
            }
            catch (Exception e)
            {
                // A failed read is logged and loading falls through to the legacy file or the
                // default. Both of those paths then save over the per-character file.
                Debug.LogWarning($"[Hud] Profile load failed: {e.Message}");
            }
        }

        // Legacy migration: copy old shared HudProfile_World.json once, then lock per-character
        var legacy = Path.Combine(Application.persistentDataPath, "HudProfile_World.json");
        if (File.Exists(legacy))
        {
            try
            {
                _current = JsonUtility.FromJson<HudProfileData>(File.ReadAllText(legacy));
                if (_current != null)
                {
                    _current.characterId = _characterId;
                    _current.name = "World";
                    EnsureEnemyPanel();
                    // The legacy file is left in place, so each character without its own file
                    // copies the same shared layout on first load.
                    Save(); // writes once; the per-character file is used from now on
                    return;
                }
            }
            catch { /* fall through */ }
        }

        // Reached when no file exists, both reads threw, or parsing returned null.
        _current = CreateDefault(_characterId);
        Save(); // first time this character logs in — lock default in
    }

    public static void LoadActive()
    {
        LoadForCharacter(ResolveCharacterId());
    }

    public static void Save()
    {
        if (_current == null)
            return;
        _current.characterId = _characterId;
        _current.name = "World";
        File.WriteAllText(PathFor(_characterId), JsonUtility.ToJson(_current, true));
    }

    public static void ResetToDefault()
    {
        // Replaces every panel and bind for the current character, and bindSchema starts at 0
        // again. The default main bar has twelve empty slots, so the next EnsureClassLoadout finds
        // no abilities and stocks the class defaults and binds.
        _current = CreateDefault(_characterId);
        Save();
    }

    public static HudProfileData CreateDefault(string characterId)
    {
        // Each call gives id, anchor x/y as screen fractions, offset x/y from that anchor, and
        // slot count. For example, bar_right1 sits 56 units left of the right edge, 45% up the
        // screen. Only the bars get slots.
        var d = new HudProfileData { name = World, characterId = characterId };
        d.panels.Add(Panel("bar_main", 0.5f, 0f, 0f, 48f, 12));
        d.panels.Add(Panel("bar_bottomLeft", 0.28f, 0f, 0f, 120f, 8));
        d.panels.Add(Panel("bar_bottomRight", 0.72f, 0f, 0f, 120f, 8));
        d.panels.Add(Panel("bar_right1", 1f, 0.45f, -56f, 0f, 12));
        d.panels.Add(Panel("bar_right2", 1f, 0.45f, -120f, 0f, 12));
        d.panels.Add(Panel("aa_swing", 0.5f, 0f, 0f, 118f, 0));
        d.panels.Add(Panel("chat", 0f, 0f, 16f, 16f, 0));
        d.panels.Add(Panel("frame_player", 0f, 0f, 16f, 200f, 0));
        d.panels.Add(Panel("frame_target", 1f, 0f, -280f, 200f, 0));
        d.panels.Add(Panel("frame_focus", 1f, 0f, -280f, 120f, 0));
        d.panels.Add(Panel("frame_party", 0f, 0f, 16f, 280f, 0));
        d.panels.Add(Panel("frame_enemies", 1f, 0.55f, -16f, 0f, 0));
        d.panels.Add(Panel("castbar", 0.5f, 0.22f, 0f, 0f, 0));
        d.panels.Add(Panel("micro", 1f, 0f, -200f, 8f, 0));
        d.panels.Add(Panel("spellbook", 0.5f, 0.55f, 0f, 0f, 0));
        // The spellbook is the only default panel that starts hidden.
        d.panels.Find(p => p.id == "spellbook").visible = false;
        return d;
    }

    static void EnsureEnemyPanel()
    {
        if (_current == null)
            return;
        bool hasEnemies = false;
        bool hasSwing = false;
        // Only these two panels are back-filled. Any other panel missing from an old file is
        // created later by GetPanel with centered defaults.
        foreach (var p in _current.panels)
        {
            if (p.id == "frame_enemies")
                hasEnemies = true;
            if (p.id == "aa_swing")
                hasSwing = true;
        }

        if (!hasEnemies)
            _current.panels.Add(Panel("frame_enemies", 1f, 0.55f, -16f, 0f, 0));
        if (!hasSwing)
            _current.panels.Add(Panel("aa_swing", 0.5f, 0f, 0f, 118f, 0));
    }

    /// <summary>
    /// Bars get a string array of length slots whose entries start null, and other code treats null
    /// and empty alike as a free slot. Zero-slot panels get an empty array.
    /// </summary>
    static HudPanelState Panel(string id, float ax, float ay, float x, float y, int slots)
    {
        return new HudPanelState
        {
            id = id,
            anchorX = ax,
            anchorY = ay,
            posX = x,
            posY = y,
            slots = slots,
            abilityIds = slots > 0 ? new string[slots] : Array.Empty<string>()
        };
    }

    /// <summary>
    /// Linear search by id. An unknown id gets a centered zero-slot panel added to the profile, so
    /// the result is never null, but the data changes without being saved.
    /// </summary>
    public static HudPanelState GetPanel(string id)
    {
        var d = Current;
        foreach (var p in d.panels)
            if (p.id == id)
                return p;
        var np = Panel(id, 0.5f, 0.5f, 0f, 0f, 0);
        d.panels.Add(np);
        return np;
    }

    public static void EnsureClassLoadout(PlayerClass cls)
    {
        // If the main bar holds only abilities this class may use, the code upgrades it in place
        // and saves only when something changed. Otherwise it clears wrong-class abilities from
        // every panel, restocks the main bar from the catalog defaults and resets slot binds.
        var main = GetPanel("bar_main");
        if (BarMatchesClass(main, cls))
        {
            // New-class upgrades (e.g. melee_charge stock) must not require a manual reset.
            bool changed = EnsureRequiredAutoAbilities(main, cls);
            // The count taken before EnsureSystemBinds lets this method detect added system binds,
            // because EnsureSystemBinds returns nothing.
            int before = Current.binds.Count;
            EnsureSystemBinds();
            // Profiles at bindSchema 0 get their slot keys replaced once with the defaults. After
            // that, only missing slot keys are filled, so a player's rebinding survives.
            if (Current.bindSchema < 1)
            {
                ResetSlotBindsToDefaults();
                Current.bindSchema = 1;
                changed = true;
            }
            else if (EnsureDefaultSlotBinds())
                changed = true;
            if (changed || Current.binds.Count != before)
                Save();
            return;
        }

        // Wrong class ability in a slot — re-stock this loadout
        StripWrongClassAbilities(cls);
        var ids = AbilityCatalog.DefaultBarIds(cls);
        // The slot count follows the length of the catalog's default list. The array is cloned so
        // later slot edits cannot change the catalog's own array.
        main.slots = ids.Length;
        main.abilityIds = (string[])ids.Clone();
        ApplyDefaultBinds(cls);
        Current.bindSchema = 1;
        Save();
    }

    /// <summary>Basic swing + charge are core; stock them into empty slots if an older profile omitted them.</summary>
    static bool EnsureRequiredAutoAbilities(HudPanelState main, PlayerClass cls)
    {
        if (main?.abilityIds == null)
            return false;

        bool changed = false;
        for (int i = 0; i < main.abilityIds.Length; i++)
        {
            // Ids are migrated and written back first, so the presence checks below see current
            // ids.
            string id = AbilityCatalog.MigrateAbilityId(main.abilityIds[i]);
            if (id != main.abilityIds[i])
            {
                main.abilityIds[i] = id;
                changed = true;
            }
        }

        bool hasAuto = false;
        bool hasWand = false;
        bool hasCharge = false;
        foreach (string id in main.abilityIds)
        {
            if (id == "melee_attack")
                hasAuto = true;
            if (id == "wand_shoot")
                hasWand = true;
            if (id == "melee_charge")
                hasCharge = true;
        }

        if (!hasAuto)
        {
            if (TryPlaceAbility(main, "melee_attack"))
                changed = true;
            else
            {
                // With no free slot, melee_attack overwrites the last slot. For example, a full
                // 12-slot bar loses whatever was in slot 11.
                main.abilityIds[main.abilityIds.Length - 1] = "melee_attack";
                changed = true;
            }
        }

        if (cls == PlayerClass.Melee && !hasCharge)
        {
            // Charge goes only into a free slot. A full bar simply goes without it.
            if (TryPlaceAbility(main, "melee_charge"))
                changed = true;
            // else: bar full — user can drag charge from Spellbook
        }

        if (AbilityCatalog.IsCaster(cls) && !hasWand)
        {
            if (TryPlaceAbility(main, "wand_shoot"))
                changed = true;
            else
            {
                // On a full bar the wand takes the second-to-last slot, so it does not overwrite
                // melee_attack in the last one. A one-slot bar gives Max(0, -1) = 0.
                int last = Mathf.Max(0, main.abilityIds.Length - 2);
                main.abilityIds[last] = "wand_shoot";
                changed = true;
            }
        }

        return changed;
    }

    static bool TryPlaceAbility(HudPanelState main, string abilityId)
    {
        // Fills the lowest-index slot that is null or empty.
        for (int i = 0; i < main.abilityIds.Length; i++)
        {
            if (string.IsNullOrEmpty(main.abilityIds[i]))
            {
                main.abilityIds[i] = abilityId;
                return true;
            }
        }

        return false;
    }

    static bool BarMatchesClass(HudPanelState main, PlayerClass cls)
    {
        if (main == null || main.abilityIds == null)
            return false;
        bool anyAbility = false;
        foreach (string raw in main.abilityIds)
        {
            string id = AbilityCatalog.MigrateAbilityId(raw);
            if (string.IsNullOrEmpty(id))
                continue;
            anyAbility = true;
            // One unknown or class-unavailable ability anywhere on the bar is enough to return
            // false.
            var def = AbilityCatalog.Get(id);
            if (def == null || !AbilityCatalog.IsAvailableTo(def, cls))
                return false;
        }
        return anyAbility; // empty first load → false → full stock defaults
    }

    static void StripWrongClassAbilities(PlayerClass cls)
    {
        foreach (var p in Current.panels)
        {
            if (p == null || p.abilityIds == null)
                continue;
            for (int i = 0; i < p.abilityIds.Length; i++)
            {
                string id = AbilityCatalog.MigrateAbilityId(p.abilityIds[i]);
                // Every panel, not only the main bar, gets its ids migrated and written back, with
                // null stored as empty.
                p.abilityIds[i] = id ?? "";
                if (string.IsNullOrEmpty(id))
                    continue;
                var def = AbilityCatalog.Get(id);
                if (def == null || !AbilityCatalog.IsAvailableTo(def, cls))
                    p.abilityIds[i] = "";
            }
        }
    }

    /// <summary>Adds missing system binds (edit mode, chat, targeting, focus).</summary>
    static void EnsureSystemBinds()
    {
        void Ensure(string target, HudKeyChord chord)
        {
            // A target that already has any entry, even one with an empty chord, is left alone, so
            // a cleared system key stays cleared.
            foreach (var b in Current.binds)
            {
                if (b != null && b.target == target)
                    return;
            }
            Current.binds.Add(new HudBindEntry { target = target, chord = chord });
        }

        // Defaults are Alt+Z for edit mode, Enter for chat, Tab for nearest target, X to clear
        // target, F for focus and Shift+F to clear focus.
        Ensure(SysEdit, HudKeyChord.OfKey(Key.Z, false, false, true));
        Ensure(SysChat, HudKeyChord.OfKey(Key.Enter));
        Ensure(SysTarget, HudKeyChord.OfKey(Key.Tab));
        Ensure(SysClear, HudKeyChord.OfKey(Key.X));
        Ensure(SysFocus, HudKeyChord.OfKey(Key.F));
        Ensure(SysClearFocus, HudKeyChord.OfKey(Key.F, false, true, false));

        // Do NOT re-add slot:* here. In-session removals (e.g. legacy purge) must not
        // resurrect defaults. Full reset uses ResetSlotBindsToDefaults().
    }

    const string World = "World";
    internal const string SysEdit = "sys:ToggleEditMode";
    internal const string SysChat = "sys:OpenChat";
    internal const string SysTarget = "sys:TargetNearest";
    internal const string SysClear = "sys:ClearTarget";
    internal const string SysFocus = "sys:FocusTarget";
    internal const string SysClearFocus = "sys:ClearFocus";

    /// <summary>
    /// Index i is the default key for main-bar slot i. Only the first 18 slots get one, and slots
    /// beyond that stay unbound.
    /// </summary>
    static readonly Key[] MainBarDefaultKeys =
    {
        Key.Digit1, Key.Digit2, Key.Digit3, Key.Digit4, Key.Digit5, Key.Digit6,
        Key.Digit7, Key.Digit8, Key.Digit9, Key.Digit0, Key.Q, Key.E, Key.R, Key.F,
        Key.C, Key.V, Key.G, Key.B
    };

    static void ApplyDefaultBinds(PlayerClass cls)
    {
        // Removes slot binds for every bar, not only the main bar, before the main-bar defaults
        // are refilled.
        Current.binds.RemoveAll(b => b != null && b.target != null && b.target.StartsWith("slot:"));
        EnsureDefaultSlotBinds();
        EnsureSystemBinds();
    }

    /// <summary>Add missing main-bar keys without overwriting in-session key changes.</summary>
    public static bool EnsureDefaultSlotBinds()
    {
        var main = GetPanel("bar_main");
        // Uses the larger of the declared slot count and the array length, and falls back to 12
        // when both are zero. For example, slots=12 with a 14-entry array gives 14 targets.
        int slots = main != null
            ? Mathf.Max(main.slots, main.abilityIds != null ? main.abilityIds.Length : 0)
            : 12;
        if (slots <= 0)
            slots = 12;

        bool changed = false;

        for (int i = 0; i < slots && i < MainBarDefaultKeys.Length; i++)
        {
            // Targets take the form slot:bar_main:index. For example, slot:bar_main:0 defaults to
            // Digit1.
            string target = $"slot:bar_main:{i}";
            bool hasKey = false;
            foreach (var b in Current.binds)
            {
                if (b != null && b.target == target && !b.chord.IsEmpty)
                {
                    hasKey = true;
                    break;
                }
            }

            if (hasKey)
                continue;

            // Reached only when this slot has no non-empty chord. Any empty-chord entries are
            // removed so exactly one default entry remains.
            Current.binds.RemoveAll(b => b != null && b.target == target);
            Current.binds.Add(new HudBindEntry
            {
                target = target,
                chord = HudKeyChord.OfKey(MainBarDefaultKeys[i])
            });
            changed = true;
        }

        return changed;
    }

    /// <summary>Keybinding panel only — stock 1–0, Q, E, R, F, C, V, G, B without touching saved chat/clear.</summary>
    public static void ResetSlotBindsToDefaults()
    {
        // Only slot binds are reset. Existing system binds are kept and missing ones are re-added.
        Current.binds.RemoveAll(b => b != null && b.target != null && b.target.StartsWith("slot:"));
        EnsureDefaultSlotBinds();
        EnsureSystemBinds();
        Save();
    }
}

// =============================================================================
// Spell hover tooltip
// =============================================================================

public static class HudSpellTooltip
{
    /// <summary>
    /// One tooltip object is shared by every caller. Ensure builds these fields together, and Show
    /// rewrites them on every call.
    /// </summary>
    static RectTransform _root;
    static Text _title;
    static Text _body;
    static Text _cost;
    static Canvas _canvas;

    public static void Show(AbilityDefinition def, RectTransform under, Canvas canvas, CombatAbilityBridge bridge = null)
    {
        if (def == null || under == null)
            return;
        // Falls back to the canvas above the hovered slot. If no tooltip can be built there, Show
        // does nothing.
        Ensure(canvas != null ? canvas : under.GetComponentInParent<Canvas>());
        if (_root == null)
            return;

        _title.text = def.DisplayName;
        string body = string.IsNullOrEmpty(def.Description) ? def.ShortLabel : def.Description;
        _body.text = body;

        // Cost and its label come from the bridge. Without a bridge the cost is 0, and the No cost
        // line is shown.
        float cost = bridge != null ? bridge.GetResourceCost(def.Id) : 0f;
        if (cost > 0.01f)
        {
            string kind = bridge != null ? bridge.GetResourceLabel() : "Mana";
            var vis = bridge != null ? bridge.GetVisual(def.Id) : default(CombatAbilityBridge.SlotVisual);
            _cost.text = $"{cost:0} {kind}";
            // The cost line turns red when the bridge's slot visual for this ability has its oom
            // flag set.
            _cost.color = vis.oom ? new Color(1f, 0.45f, 0.4f) : new Color(0.55f, 0.78f, 1f);
        }
        else if (def.CombatAction == KeybindManager.Action.AutoAttack ||
                 def.CombatAction == KeybindManager.Action.HealWand)
        {
            _cost.text = "No cost";
            _cost.color = new Color(0.65f, 0.7f, 0.65f);
        }
        else
        {
            _cost.text = "No cost";
            _cost.color = new Color(0.65f, 0.7f, 0.65f);
        }

        // The layout is rebuilt before preferredHeight is read, so the wrapped height matches the
        // new text.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_root);
        float bodyH = _body.preferredHeight;
        // Height is the fixed header space plus the body height, held between 88 and 160. For
        // example, a body of 40 gives 98, and a body of 150 is capped at 160.
        float height = Mathf.Clamp(58f + bodyH, 88f, 160f);
        _root.sizeDelta = new Vector2(240f, height);
        _root.gameObject.SetActive(true);

        // Float above the hovered slot in screen space
        var corners = new Vector3[4];
        under.GetWorldCorners(corners);
        // Corners 1 and 2 are the top-left and top-right world corners, so this is the slot's top
        // center. With the tooltip's bottom-center pivot, the tooltip rests 8 world units above
        // the slot.
        Vector3 top = (corners[1] + corners[2]) * 0.5f;
        _root.position = top + Vector3.up * 8f;
        ClampOnScreen(_root);
    }

    public static void Hide()
    {
        if (_root != null)
            _root.gameObject.SetActive(false);
    }

    /// <summary>
    /// Compares world corners with screen pixels, which match for an overlay canvas. Right and top
    /// overflow shift the tooltip back inside an 8-pixel margin. The left check runs after the
    /// right one, so when both overflow the left edge wins.
    /// </summary>
    static void ClampOnScreen(RectTransform rt)
    {
        Vector3[] c = new Vector3[4];
        rt.GetWorldCorners(c);
        float pad = 8f;
        Vector3 shift = Vector3.zero;
        if (c[2].x > Screen.width - pad)
            shift.x = Screen.width - pad - c[2].x;
        if (c[0].x < pad)
            shift.x = pad - c[0].x;
        if (c[1].y > Screen.height - pad)
            shift.y = Screen.height - pad - c[1].y;
        rt.position += shift;
    }

    static void Ensure(Canvas canvas)
    {
        if (canvas == null)
            return;
        // Reused until a different canvas arrives. The old tooltip is then destroyed and rebuilt
        // on the new canvas.
        if (_root != null && _canvas == canvas)
            return;

        _canvas = canvas;
        if (_root != null)
            UnityEngine.Object.Destroy(_root.gameObject);

        var go = new GameObject("SpellTooltip", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        go.transform.SetParent(canvas.transform, false);
        go.transform.SetAsLastSibling();
        _root = go.GetComponent<RectTransform>();
        _root.sizeDelta = new Vector2(240f, 100f);
        _root.pivot = new Vector2(0.5f, 0f);
        var bg = go.GetComponent<Image>();
        bg.sprite = HudUi.WhiteSprite;
        bg.color = new Color(0.05f, 0.06f, 0.09f, 0.94f);
        bg.raycastTarget = false;

        // Title and cost are top-anchored strips 20 units narrower than the tooltip, placed 6 and
        // 26 units below the top. The body fills the rest, inset 10 at the sides, 8 at the bottom
        // and 48 from the top.
        _title = HudUi.Text(_root, "Title", "", 15, new Color(1f, 0.92f, 0.55f), TextAnchor.UpperLeft, false);
        var trt = _title.GetComponent<RectTransform>();
        trt.anchorMin = new Vector2(0f, 1f);
        trt.anchorMax = Vector2.one;
        trt.pivot = new Vector2(0.5f, 1f);
        trt.sizeDelta = new Vector2(-20f, 22f);
        trt.anchoredPosition = new Vector2(0f, -6f);
        _title.fontStyle = FontStyle.Bold;
        _title.raycastTarget = false;

        _cost = HudUi.Text(_root, "Cost", "", 12, new Color(0.55f, 0.78f, 1f), TextAnchor.UpperLeft, false);
        var crt = _cost.GetComponent<RectTransform>();
        crt.anchorMin = new Vector2(0f, 1f);
        crt.anchorMax = Vector2.one;
        crt.pivot = new Vector2(0.5f, 1f);
        crt.sizeDelta = new Vector2(-20f, 18f);
        crt.anchoredPosition = new Vector2(0f, -26f);
        _cost.raycastTarget = false;

        _body = HudUi.Text(_root, "Body", "", 12, new Color(0.85f, 0.88f, 0.92f), TextAnchor.UpperLeft, false);
        var brt = _body.GetComponent<RectTransform>();
        brt.anchorMin = Vector2.zero;
        brt.anchorMax = Vector2.one;
        brt.offsetMin = new Vector2(10f, 8f);
        brt.offsetMax = new Vector2(-10f, -48f);
        _body.horizontalOverflow = HorizontalWrapMode.Wrap;
        // Vertical overflow lets the text grow past the body rect. Show then sizes the tooltip
        // from the text's preferred height.
        _body.verticalOverflow = VerticalWrapMode.Overflow;
        _body.raycastTarget = false;

        _root.gameObject.SetActive(false);
    }
}

// =============================================================================
// HudSpellbookDrag / HudSpellbookPanel
// =============================================================================

public class HudSpellbookDrag : MonoBehaviour,
    UnityEngine.EventSystems.IBeginDragHandler,
    UnityEngine.EventSystems.IDragHandler,
    UnityEngine.EventSystems.IEndDragHandler
{
    /// <summary>
    /// Set by HudSpellbookPanel.CreateEntry to the ability this icon stands for.
    /// </summary>
    public string AbilityId;
    Image _img;
    /// <summary>
    /// Saved raycast states, restored when the drag ends.
    /// </summary>
    bool _wasRaycast;
    CanvasGroup _bookGroup;
    bool _bookBlocks;

    void Awake()
    {
        _img = GetComponent<Image>();
    }

    public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Publishes the drag through HudActionSlot's static fields. DragFromSlot=false marks it as
        // coming from the spellbook rather than from another slot.
        HudActionSlot.DragAbilityId = AbilityId;
        HudActionSlot.DragFromSlot = false;
        HudActionSlot.DragSource = null;
        if (_img != null)
        {
            _wasRaycast = _img.raycastTarget;
            _img.raycastTarget = false;
        }

        var book = GetComponentInParent<HudSpellbookPanel>();
        if (book != null)
        {
            _bookGroup = book.GetComponent<CanvasGroup>();
            if (_bookGroup == null)
                _bookGroup = book.gameObject.AddComponent<CanvasGroup>();
            _bookBlocks = _bookGroup.blocksRaycasts;
            // With raycasts off on the icon and the whole book, raycasts during the drag reach the
            // action bar beneath the book.
            _bookGroup.blocksRaycasts = false;
        }

        var canvas = GetComponentInParent<Canvas>();
        HudDragGhost.Begin(AbilityId, canvas);
    }

    public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        HudDragGhost.Drag();
    }

    public void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        HudDragGhost.End();

        if (_img != null)
            _img.raycastTarget = _wasRaycast;
        if (_bookGroup != null)
        {
            _bookGroup.blocksRaycasts = _bookBlocks;
            _bookGroup = null;
        }

        // When the shared drag id was cleared elsewhere or the drag is marked as from a slot,
        // nothing is assigned and DragAbilityId is not reset here.
        if (string.IsNullOrEmpty(HudActionSlot.DragAbilityId) || HudActionSlot.DragFromSlot)
            return;

        string ability = HudActionSlot.DragAbilityId;

        HudActionSlot slot = FindSlotUnderPointer(eventData);

        // Dropping outside any action slot only clears the shared drag id, leaving the profile
        // unchanged.
        if (slot != null && HudController.Instance != null)
            HudController.Instance.SetSlotAbility(slot.BarId, slot.Index, ability);

        HudActionSlot.DragAbilityId = null;
    }

    static HudActionSlot FindSlotUnderPointer(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // EndDrag often has pointerEnter == null; actionbar sits above the book's
        // raycast block, so always fall back to RaycastAll (top-most first).
        if (eventData.pointerEnter != null)
        {
            var slot = eventData.pointerEnter.GetComponentInParent<HudActionSlot>();
            if (slot != null)
                return slot;
        }

        var hits = new System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult>();
        if (UnityEngine.EventSystems.EventSystem.current != null)
        {
            UnityEngine.EventSystems.EventSystem.current.RaycastAll(eventData, hits);
            for (int i = 0; i < hits.Count; i++)
            {
                var slot = hits[i].gameObject.GetComponentInParent<HudActionSlot>();
                if (slot != null)
                    return slot;
            }
        }
        return null;
    }
}

public class HudSpellbookPanel : MonoBehaviour
{
    HudController _hud;
    RectTransform _grid;

    /// <summary>
    /// Each call adds a background, title, close button and grid under this panel. The entries come
    /// from AbilityCatalog.ForClass for the given class.
    /// </summary>
    public void Build(HudController hud, PlayerClass cls)
    {
        _hud = hud;
        var theme = HudTheme.Current;
        var rt = GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(360f, 280f);
        HudUi.Image(rt, "Bg", theme.panelBg, true);
        HudUi.Text(rt, "Title", "Spellbook — drag to bars", 14, theme.accent, TextAnchor.UpperCenter, false);
        // The title and close button are positioned after creation by looking them up by child
        // name.
        var title = rt.Find("Title") as RectTransform;
        title.anchorMin = new Vector2(0f, 1f);
        title.anchorMax = new Vector2(1f, 1f);
        title.pivot = new Vector2(0.5f, 1f);
        title.sizeDelta = new Vector2(-16f, 28f);
        title.anchoredPosition = new Vector2(0f, -6f);

        var closeHost = HudUi.Root(rt, "Close");
        closeHost.anchorMin = new Vector2(1f, 1f);
        closeHost.anchorMax = new Vector2(1f, 1f);
        closeHost.pivot = new Vector2(1f, 1f);
        closeHost.sizeDelta = new Vector2(28f, 28f);
        closeHost.anchoredPosition = new Vector2(-4f, -4f);
        // The close button hides the book through the controller rather than deactivating this
        // object directly.
        HudUi.Button(closeHost, "Btn", "X", new Color(0.35f, 0.2f, 0.15f, 0.95f), () => _hud.SetSpellbookVisible(false));
        HudUi.Stretch(closeHost.Find("Btn") as RectTransform);

        _grid = HudUi.Root(rt, "Grid");
        _grid.anchorMin = new Vector2(0f, 0f);
        _grid.anchorMax = new Vector2(1f, 1f);
        _grid.offsetMin = new Vector2(12f, 12f);
        _grid.offsetMax = new Vector2(-12f, -40f);
        var gl = _grid.gameObject.AddComponent<UnityEngine.UI.GridLayoutGroup>();
        // Cells are 8 units wider and 22 taller than a slot, which leaves room for the name label,
        // in six fixed columns. For example, slotSize 40 gives 48×62 cells.
        gl.cellSize = new Vector2(theme.slotSize + 8f, theme.slotSize + 22f);
        gl.spacing = new Vector2(6f, 6f);
        gl.constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
        gl.constraintCount = 6;

        foreach (var ab in AbilityCatalog.ForClass(cls))
            CreateEntry(ab);
    }

    void CreateEntry(AbilityDefinition ab)
    {
        var hostRt = HudUi.Root(_grid, ab.Id);
        var iconRt = HudUi.Root(hostRt, "Icon");
        iconRt.anchorMin = new Vector2(0.5f, 1f);
        iconRt.anchorMax = new Vector2(0.5f, 1f);
        iconRt.pivot = new Vector2(0.5f, 1f);
        iconRt.sizeDelta = new Vector2(HudTheme.Current.slotSize, HudTheme.Current.slotSize);
        iconRt.anchoredPosition = new Vector2(0f, 0f);
        var img = iconRt.gameObject.AddComponent<Image>();
        img.sprite = ab.Icon != null ? ab.Icon : HudUi.WhiteSprite;
        img.preserveAspect = true;
        // Only the icon carries the drag handler. The name label is its sibling, so a drag started
        // on the label never reaches the handler.
        iconRt.gameObject.AddComponent<HudSpellbookDrag>().AbilityId = ab.Id;

        HudUi.Text(hostRt, "Name", ab.DisplayName, 10, HudTheme.Current.textMuted, TextAnchor.LowerCenter, false);
        var n = hostRt.Find("Name") as RectTransform;
        n.anchorMin = new Vector2(0f, 0f);
        n.anchorMax = new Vector2(1f, 0f);
        n.pivot = new Vector2(0.5f, 0f);
        n.sizeDelta = new Vector2(0f, 18f);
        n.anchoredPosition = Vector2.zero;
    }
}
