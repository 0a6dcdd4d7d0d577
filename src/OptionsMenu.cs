/*
 * Draws an always-visible Options button and, when open, a centered panel with layout, keybind and
 * account tabs. OnGUI and Update share `_listeningSlot`: clicking a keybind row in OnGUI sets it,
 * and from then on Update polls HudKeyChord once per frame until a chord arrives or Escape
 * cancels. A captured chord replaces any earlier bind for that slot in HudProfile.Current, is
 * saved, and is passed to HudController when one exists. A single `_status` message appears at the
 * bottom of whichever tab is drawn. Awake registers the static Instance and loads keybinds.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// In-game options: layout edit per character + full slot keybinds.
/// </summary>
public class OptionsMenu : MonoBehaviour
{
    /// <summary>
    /// Awake overwrites this, and OnDestroy clears it only if it still points to the object being
    /// destroyed, so destroying an older menu never nulls a newer one.
    /// </summary>
    public static OptionsMenu Instance { get; private set; }

    private bool _open;
    /// <summary>
    /// 0 draws the layout tab, 1 the keybinds tab, and any other value the account tab.
    /// </summary>
    private int _tab;
    /// <summary>
    /// Holds a bind target such as "slot:bar_main:3" while waiting for a key press. Null or empty
    /// means no capture is pending.
    /// </summary>
    private string _listeningSlot;
    private Vector2 _keyScroll;
    /// <summary>
    /// One status message shared by all tabs, so a message set on one tab still shows after
    /// switching tabs.
    /// </summary>
    private string _status;

    /// <summary>
    /// Clears the pending capture as well, because Update keeps capturing even while the panel is
    /// hidden.
    /// </summary>
    public void Close() { _listeningSlot = null; _open = false; }
    public bool IsOpen => _open;
    public bool IsListening => !string.IsNullOrEmpty(_listeningSlot);

    private void Awake()
    {
        Instance = this;
        KeybindManager.EnsureLoaded();
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    private void Update()
    {
        var kb = Keyboard.current;
        // Escape works in layers: one press cancels a pending capture if there is one, and only
        // otherwise closes the panel.
        if (kb != null && kb.escapeKey.wasPressedThisFrame)
        {
            if (!string.IsNullOrEmpty(_listeningSlot)) _listeningSlot = null;
            else if (_open) _open = false;
        }

        // Capture does not check `_open`. This is why every path that closes the panel also clears
        // `_listeningSlot`.
        if (!string.IsNullOrEmpty(_listeningSlot))
            TryCaptureSlotBind();
    }

    private void TryCaptureSlotBind()
    {
        if (string.IsNullOrEmpty(_listeningSlot)) return;
        // Returns early on every frame without a usable chord. The same slot is simply retried
        // next frame.
        if (!HudKeyChord.TryCapture(out var chord)) return;

        var binds = HudProfile.Current.binds;
        // Removing every earlier entry for this target keeps at most one bind per slot. Null
        // entries are skipped, not removed.
        binds.RemoveAll(b => b != null && b.target == _listeningSlot);
        binds.Add(new HudBindEntry { target = _listeningSlot, chord = chord });
        HudProfile.Save();
        if (HudController.Instance != null)
            HudController.Instance.ReloadBindsFromProfile();

        // For example, target "slot:bar_main:3" gives "Slot 4 → " followed by the chord's label.
        _status = PrettySlot(_listeningSlot) + " → " + chord.Label();
        // Ends the capture so later key presses are not taken as binds.
        _listeningSlot = null;
    }

    /// <summary>
    /// The button is drawn in every OnGUI pass. The panel is drawn only while open.
    /// </summary>
    private void OnGUI()
    {
        DrawOptionsButton();
        if (_open) DrawPanel();
    }

    private void DrawOptionsButton()
    {
        // The button is anchored to the right edge: it starts 110 px from the right and is 96 px
        // wide, which leaves a 14 px margin.
        var r = new Rect(Screen.width - 110f, 12f, 96f, 32f);
        var st = new GUIStyle(GUI.skin.button) { fontSize = 14, fontStyle = FontStyle.Bold };
        if (GUI.Button(r, "Options", st))
        {
            // Toggling the panel either way also drops any pending capture.
            _open = !_open;
            _listeningSlot = null;
        }
    }

    private void DrawPanel()
    {
        float pw = 520f, ph = 420f;
        // Centers the fixed 520×420 panel. On a 1920×1080 screen it starts at x = 700, y = 330.
        var r = new Rect((Screen.width - pw) * 0.5f, (Screen.height - ph) * 0.5f, pw, ph);
        // GUI.color tints the white texture into a translucent backdrop and then a gold top strip.
        // It is reset to white afterwards so later controls are not tinted.
        GUI.color = new Color(0f, 0f, 0f, 0.82f);
        GUI.DrawTexture(r, GuiUtil.White);
        GUI.color = new Color(0.85f, 0.7f, 0.35f, 1f);
        GUI.DrawTexture(new Rect(r.x, r.y, r.width, 3f), GuiUtil.White);
        GUI.color = Color.white;

        var title = new GUIStyle(GUI.skin.label)
        {
            fontSize = 22,
            fontStyle = FontStyle.Bold,
            alignment = TextAnchor.MiddleCenter
        };
        title.normal.textColor = new Color(1f, 0.9f, 0.55f);
        GUI.Label(new Rect(r.x, r.y + 10f, r.width, 32f), "Options", title);

        var tabSt = new GUIStyle(GUI.skin.button) { fontSize = 13, fontStyle = FontStyle.Bold };
        if (GUI.Button(new Rect(r.x + 24f, r.y + 50f, 120f, 28f), "UI Layout", tabSt)) _tab = 0;
        if (GUI.Button(new Rect(r.x + 152f, r.y + 50f, 120f, 28f), "Keybinds", tabSt)) _tab = 1;
        if (GUI.Button(new Rect(r.x + 280f, r.y + 50f, 120f, 28f), "Account", tabSt)) _tab = 2;

        if (GUI.Button(new Rect(r.xMax - 100f, r.y + 12f, 80f, 26f), "Close"))
        {
            _open = false;
            _listeningSlot = null;
        }

        // Insets the body 20 px on each side and 90 px from the top, below the title and tabs. For
        // a 520×420 panel this gives 480×310.
        var body = new Rect(r.x + 20f, r.y + 90f, r.width - 40f, r.height - 110f);

        if (_tab == 0) DrawLayoutTab(body);
        else if (_tab == 1) DrawKeybindsTab(body);
        else DrawAccountTab(body);
    }

    private void DrawAccountTab(Rect body)
    {
        var st = new GUIStyle(GUI.skin.label) { fontSize = 14, wordWrap = true };
        st.normal.textColor = new Color(0.9f, 0.92f, 0.95f);
        // Ensure is used here, while the keybinds tab only reads GameSession.Instance and falls
        // back to "Character".
        var gs = GameSession.Ensure();
        GUI.Label(new Rect(body.x, body.y, body.width, 50f),
            $"Logged in as {gs.CharacterName}\n{PlayerClassInfo.DisplayName(gs.SelectedClass)} · {gs.Race} · {gs.Faction}", st);
        GUI.Label(new Rect(body.x, body.y + 70f, body.width, 50f),
            "Logout saves your Hub position and returns to Character Select so you can switch heroes.", st);

        var btn = new GUIStyle(GUI.skin.button) { fontSize = 15, fontStyle = FontStyle.Bold };
        if (GUI.Button(new Rect(body.x + 40f, body.y + 140f, body.width - 80f, 44f),
            "Switch Character / Logout", btn))
        {
            // The panel is closed before logout runs.
            _open = false;
            gs.LogoutToCharacterSelect();
        }

        if (GUI.Button(new Rect(body.x + 40f, body.y + 200f, body.width - 80f, 36f), "Save position now", btn))
        {
            gs.PersistActiveLogoutPose();
            _status = "Logout position saved.";
        }

        if (!string.IsNullOrEmpty(_status))
        {
            var stat = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 12 };
            stat.normal.textColor = new Color(0.6f, 1f, 0.7f);
            GUI.Label(new Rect(body.x, body.yMax - 28f, body.width, 24f), _status, stat);
        }
    }

    private void DrawLayoutTab(Rect body)
    {
        var st = new GUIStyle(GUI.skin.label) { fontSize = 14, wordWrap = true };
        st.normal.textColor = new Color(0.9f, 0.92f, 0.95f);
        GUI.Label(new Rect(body.x, body.y, body.width, 60f),
            "Unlock Canvas HUD to drag panels. Layout & keybinds are saved per character. Arena tab = place enemy frames.", st);

        string lockLabel = GameUiSettings.LayoutEditMode ? "Lock UI Layout" : "Unlock UI Layout (arena preview)";
        if (GUI.Button(new Rect(body.x + 40f, body.y + 80f, body.width - 80f, 40f), lockLabel))
        {
            // The new state is the inverse of the current edit mode. It is applied globally first
            // and then to the HUD.
            bool on = !GameUiSettings.LayoutEditMode;
            GameUiSettings.SetLayoutEditMode(on);
            var loadout = GetComponent<ClassLoadout>();
            // When a ClassLoadout is present and not in arena mode, the loadout drives the
            // preview. Otherwise a HudController is ensured on this object, configured, and
            // switched into edit mode directly.
            if (loadout != null && !loadout.IsArenaMode)
                loadout.SetHubUiPreview(on);
            else
            {
                var hud = HudController.EnsureOn(gameObject);
                hud.Configure(true, false);
                hud.SetEditMode(on);
            }
        }

        if (GameUiSettings.LayoutEditMode)
        {
            var hint = new GUIStyle(GUI.skin.label) { fontSize = 13, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
            hint.normal.textColor = new Color(1f, 0.85f, 0.3f);
            GUI.Label(new Rect(body.x, body.y + 130f, body.width, 50f), "EDIT HUD — drag panels · Alt+Z lock\nShift+spell = self-cast · F = focus", hint);
        }

        if (GUI.Button(new Rect(body.x + 40f, body.y + 200f, body.width - 80f, 32f), "Reset this character's HUD"))
        {
            // After resetting, the class loadout is re-applied only if this object has a
            // ClassLoadout. The HUD is then rebuilt if a controller exists.
            HudProfile.ResetToDefault();
            var loadout = GetComponent<ClassLoadout>();
            if (loadout != null)
                HudProfile.EnsureClassLoadout(loadout.CurrentClass);
            if (HudController.Instance != null)
                HudController.Instance.Rebuild();
            _status = "HUD layout reset for this character.";
        }

        if (!string.IsNullOrEmpty(_status))
        {
            var stat = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 12 };
            stat.normal.textColor = new Color(0.6f, 1f, 0.7f);
            GUI.Label(new Rect(body.x, body.yMax - 28f, body.width, 24f), _status, stat);
        }
    }

    private void DrawKeybindsTab(Rect body)
    {
        var st = new GUIStyle(GUI.skin.label) { fontSize = 12 };
        st.normal.textColor = new Color(0.85f, 0.88f, 0.92f);
        string who = GameSession.Instance != null ? GameSession.Instance.CharacterName : "Character";
        GUI.Label(new Rect(body.x, body.y, body.width - 170f, 40f),
            string.IsNullOrEmpty(_listeningSlot)
                ? $"Action bar slots for {who} — spells inherit the slot key when you drag them on."
                : $"Press a key for {PrettySlot(_listeningSlot)}…  Esc = cancel",
            st);

        if (GUI.Button(new Rect(body.xMax - 160f, body.y, 150f, 26f), "Reset bar keys"))
        {
            HudProfile.ResetSlotBindsToDefaults();
            // Sets bindSchema to 1 before saving, so the saved profile carries that value
            // alongside the reset binds.
            HudProfile.Current.bindSchema = 1;
            HudProfile.Save();
            HudController.Instance?.ReloadBindsFromProfile();
            _status = "Action bar keys reset to 1–0 / Q E R F…";
        }

        bool showLbl = HudProfile.ShowSlotKeyLabels;
        bool toggled = GUI.Toggle(new Rect(body.x, body.y + 42f, body.width, 22f), showLbl, " Show keybind labels on action bar slots");
        // Writes the setting only when the toggle changed, not on every OnGUI pass.
        if (toggled != showLbl)
            HudProfile.ShowSlotKeyLabels = toggled;

        // Show the character's actual action bar slots (1..N) with their spell name + key.
        var bar = HudProfile.GetPanel("bar_main");
        // Uses the larger of the panel's slot count and its ability-id count. For example, 10
        // slots and 12 ids give 12 rows. A missing panel, or a result of 0, falls back to 12.
        int n = bar != null ? Mathf.Max(bar.slots, bar.abilityIds != null ? bar.abilityIds.Length : 0) : 12;
        if (n <= 0) n = 12;

        var scrollRect = new Rect(body.x, body.y + 70f, body.width, body.height - 78f);
        float rowH = 28f;
        // Each row takes 28 px plus a 4 px gap, so 12 rows need 12 × 32 + 8 = 392 px. The content
        // is 20 px narrower than the view, leaving room for the scrollbar.
        float contentH = n * (rowH + 4f) + 8f;
        var content = new Rect(0, 0, scrollRect.width - 20f, contentH);
        _keyScroll = GUI.BeginScrollView(scrollRect, _keyScroll, content);

        float y = 4f;
        for (int i = 0; i < n; i++)
        {
            // This format must match the targets stored in binds and the third colon-separated
            // field that PrettySlot parses.
            string target = $"slot:bar_main:{i}";
            // Indexes past the ability array give an empty id. When no definition is found, the
            // row shows "(empty)".
            string abId = (bar != null && bar.abilityIds != null && i < bar.abilityIds.Length) ? bar.abilityIds[i] : "";
            string nm = "";
            var def = AbilityCatalog.Get(abId);
            if (def != null) nm = def.DisplayName;

            GUI.Label(new Rect(4f, y, 210f, rowH),
                string.IsNullOrEmpty(nm) ? $"Slot {i + 1}  (empty)" : $"Slot {i + 1}  —  {nm}", st);

            // The row currently capturing shows an ellipsis instead of its bound chord.
            string chordLabel = _listeningSlot == target ? "…" : SlotChordLabel(target);
            if (GUI.Button(new Rect(220f, y, 180f, rowH), chordLabel))
            {
                // Starting a capture clears the old status, so a previous message doesn't linger
                // beside the prompt.
                _listeningSlot = target;
                _status = null;
            }
            y += rowH + 4f;
        }
        GUI.EndScrollView();

        if (!string.IsNullOrEmpty(_status))
        {
            var stat = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleLeft, fontSize = 12 };
            stat.normal.textColor = new Color(0.6f, 1f, 0.7f);
            GUI.Label(new Rect(body.x, body.yMax - 22f, body.width, 20f), _status, stat);
        }
    }

    private static string SlotChordLabel(string target)
    {
        // The first non-null, non-empty bind for the target wins. A target with no such bind shows
        // a dash.
        foreach (var b in HudProfile.Current.binds)
        {
            if (b != null && b.target == target && !b.chord.IsEmpty)
                return b.chord.Label();
        }
        return "—";
    }

    private static string PrettySlot(string target)
    {
        if (string.IsNullOrEmpty(target)) return "slot";
        var parts = target.Split(':');
        // The third field is read as a zero-based index and shown one-based. Targets that don't
        // parse are returned unchanged.
        if (parts.Length >= 3 && int.TryParse(parts[2], out int slotIndex))
            return $"Slot {slotIndex + 1}";
        return target;
    }
}
