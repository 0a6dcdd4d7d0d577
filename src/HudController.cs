using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

/// <summary>
/// Canvas HUD of the local player: builds a screen-space canvas from HudProfile.Current's panels
/// (action bars, chat, spellbook, swing bar, unit frames, cast bar, micro menu), each placed by its
/// saved anchor, position and scale and movable in edit mode. While it is active the IMGUI frames
/// and spell bar stay off and it reads the profile's slot and system binds itself.
/// </summary>
// Runs before OptionsMenu, so the key that ends a rebind there is not also cast here.
[DefaultExecutionOrder(-50)]
public class HudController : MonoBehaviour
{
    const float FrameWidth = 220f;
    const float RowHeight = 24f;
    const float ResHeight = 12f;

    /// <summary>
    /// One unit row of a frame panel: a button with the unit's name and HP over its HP fill, and in
    /// frames with a resource bar, the unit's class resource under it.
    /// </summary>
    private class UnitRow
    {
        public Text Label;
        public Image Fill;
        public Text ResLabel;
        public Image ResFill;
        public Health Unit;
    }

    /// <summary>A slot bind read from the profile, "slot:barId:index".</summary>
    private struct SlotBind
    {
        public string BarId;
        public int Index;
        public HudKeyChord Chord;
    }

    public static HudController Instance { get; private set; }

    /// <summary>True while the local player's canvas HUD is built: the IMGUI frames and spell bar then stay off.</summary>
    public static bool IsCanvasHudActive =>
        Instance != null && Instance.isActiveAndEnabled && Instance._canvas != null;

    /// <summary>True when the HUD reads the ability keys, so the combat components skip their own.</summary>
    public static bool OwnsAbilityHotkeys => IsCanvasHudActive && Instance._showBars;

    public bool EditMode { get; private set; }

    public bool ChatFocused => _chat != null && _chat.IsFocused;

    private Canvas _canvas;
    private bool _showBars = true;
    private bool _spellbookOpen;
    private bool _chatWasFocused;
    private string _listenBind;
    private Text _bindHint;
    private HudChatPanel _chat;
    private HudAaSwingView _swing;
    private Image _castFill;
    private Text _castLabel;
    private readonly Dictionary<string, RectTransform> _panels = new Dictionary<string, RectTransform>();
    private readonly Dictionary<string, HudActionBar> _bars = new Dictionary<string, HudActionBar>();
    private readonly Dictionary<string, List<UnitRow>> _frames = new Dictionary<string, List<UnitRow>>();
    private readonly Dictionary<string, HudKeyChord> _sysBinds = new Dictionary<string, HudKeyChord>();
    private readonly List<SlotBind> _slotBinds = new List<SlotBind>();

    public static HudController EnsureOn(GameObject go)
    {
        var hud = go.GetComponent<HudController>();
        if (hud == null)
            hud = go.AddComponent<HudController>();
        Instance = hud;
        return hud;
    }

    private void OnDestroy()
    {
        if (_canvas != null)
            Destroy(_canvas.gameObject);
        if (Instance == this)
            Instance = null;
    }

    /// <summary>Shows or hides the action bars and sets edit mode; builds the canvas the first time.</summary>
    public void Configure(bool showBars, bool editMode)
    {
        _showBars = showBars;
        if (_canvas == null)
            Rebuild();
        SetEditMode(editMode);
    }

    /// <summary>Edit mode lets HudMover drag panels; the shared layout setting follows it.</summary>
    public void SetEditMode(bool on)
    {
        EditMode = on;
        if (!on)
            _listenBind = null;
        if (GameUiSettings.LayoutEditMode != on)
            GameUiSettings.SetLayoutEditMode(on);
    }

    /// <summary>Throws the canvas away and builds it again from the profile, stocked for the class.</summary>
    public void Rebuild()
    {
        if (_canvas != null)
        {
            _canvas.gameObject.SetActive(false);
            Destroy(_canvas.gameObject);
        }
        _panels.Clear();
        _bars.Clear();
        _frames.Clear();
        _chat = null;
        _swing = null;

        ClassLoadout loadout = GetComponent<ClassLoadout>();
        PlayerClass cls = loadout != null ? loadout.CurrentClass : PlayerClass.Dps;
        HudProfile.EnsureClassLoadout(cls);

        var canvasGo = new GameObject("HudCanvas", typeof(RectTransform));
        _canvas = canvasGo.AddComponent<Canvas>();
        _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvasGo.AddComponent<GraphicRaycaster>();
        // The event system stands on its own, so it outlives a rebuilt or replaced canvas.
        if (EventSystem.current == null)
            new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
        var root = (RectTransform)canvasGo.transform;

        foreach (HudPanelState state in HudProfile.Current.panels)
        {
            if (state == null || _panels.ContainsKey(state.id))
                continue;
            RectTransform panel = HudUi.Root(root, state.id);
            if (!BuildPanel(panel, state, cls))
            {
                Destroy(panel.gameObject);
                continue;
            }
            _panels[state.id] = panel;
            var mover = panel.gameObject.AddComponent<HudMover>();
            mover.Init(this, state.id);
            mover.ApplyState(state);
        }

        _bindHint = HudUi.Text(root, "BindHint", "", 16, HudTheme.Current.accent, TextAnchor.UpperCenter, false);
        _bindHint.rectTransform.offsetMax = new Vector2(0f, -60f);
        ReloadBindsFromProfile();
    }

    private static bool IsBar(string id) => id != null && id.StartsWith("bar_");

    private bool BuildPanel(RectTransform panel, HudPanelState state, PlayerClass cls)
    {
        HudTheme t = HudTheme.Current;
        string id = state.id;
        if (IsBar(id))
        {
            var bar = panel.gameObject.AddComponent<HudActionBar>();
            int count = state.slots > 0 ? state.slots : state.abilityIds.Length;
            bar.Build(this, id, count, id.StartsWith("bar_right"));
            bar.ApplyAbilities(state.abilityIds);
            _bars[id] = bar;
            return true;
        }

        switch (id)
        {
            case "chat":
                _chat = panel.gameObject.AddComponent<HudChatPanel>();
                _chat.Build(GetComponent<NetworkPlayerController>());
                return true;
            case "spellbook":
                panel.gameObject.AddComponent<HudSpellbookPanel>().Build(this, cls);
                return true;
            case "aa_swing":
                _swing = panel.gameObject.AddComponent<HudAaSwingView>();
                _swing.Build();
                _swing.Bind(GetComponent<AutoAttack>());
                return true;
            case "frame_player":
            case "frame_target":
                BuildFrame(panel, 1, true);
                return true;
            case "frame_focus":
                BuildFrame(panel, 1, false);
                return true;
            case "frame_party":
                BuildFrame(panel, 4, true);
                return true;
            case "frame_enemies":
                BuildFrame(panel, 5, true);
                return true;
            case "castbar":
                panel.sizeDelta = new Vector2(240f, 22f);
                HudUi.Image(panel, "Bg", t.panelBg, true);
                _castFill = HudUi.Image(panel, "Fill", new Color(0.95f, 0.75f, 0.25f, 0.95f));
                _castFill.type = Image.Type.Filled;
                _castFill.fillMethod = Image.FillMethod.Horizontal;
                _castLabel = HudUi.Text(panel, "Label", "", 12, t.textPrimary, TextAnchor.MiddleCenter, false);
                return true;
            case "micro":
                panel.sizeDelta = new Vector2(184f, 28f);
                AddMicroButton(panel, "Character", 0, () => GetComponent<CharacterSheetUI>()?.ToggleOpen());
                AddMicroButton(panel, "Spellbook", 1, () => SetSpellbookVisible(!_spellbookOpen));
                return true;
        }
        return false;
    }

    private static void AddMicroButton(RectTransform panel, string label, int index, System.Action onClick)
    {
        Button b = HudUi.Button(panel, label, label, HudTheme.Current.slotBg, onClick);
        RectTransform rt = b.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = rt.pivot = Vector2.zero;
        rt.sizeDelta = new Vector2(88f, 28f);
        rt.anchoredPosition = new Vector2(index * 96f, 0f);
    }

    /// <summary>
    /// A frame panel of rows, each a button named "Unit" (one row) or "Unit_i"; with resource, under
    /// each a bar "ResBar" labelled "Res" (same suffix) for the unit's mana or Warpath, where
    /// UnitFramesUI drew the mana bar.
    /// </summary>
    private void BuildFrame(RectTransform panel, int rows, bool resource)
    {
        HudTheme t = HudTheme.Current;
        float pitch = RowHeight + 4f + (resource ? ResHeight + 2f : 0f);
        panel.sizeDelta = new Vector2(FrameWidth, rows * pitch + 4f);
        var list = new List<UnitRow>();
        for (int i = 0; i < rows; i++)
        {
            var row = new UnitRow();
            string suffix = rows == 1 ? "" : "_" + i;
            float y = -4f - i * pitch;
            Button b = HudUi.Button(panel, "Unit" + suffix, "", t.panelBg, () => OnFrameClicked(row));
            RectTransform rt = b.GetComponent<RectTransform>();
            PlaceRow(rt, y, RowHeight);
            row.Fill = HudUi.Image(rt, "Hp", new Color(0.2f, 0.78f, 0.28f, 0.9f));
            row.Fill.type = Image.Type.Filled;
            row.Fill.fillMethod = Image.FillMethod.Horizontal;
            row.Fill.transform.SetAsFirstSibling();
            row.Label = b.GetComponentInChildren<Text>();
            if (resource)
            {
                Image bar = HudUi.Image(panel, "ResBar" + suffix, t.barBg);
                PlaceRow(bar.rectTransform, y - RowHeight - 2f, ResHeight);
                row.ResFill = HudUi.Image(bar.rectTransform, "Fill", Color.white);
                row.ResFill.type = Image.Type.Filled;
                row.ResFill.fillMethod = Image.FillMethod.Horizontal;
                row.ResLabel = HudUi.Text(panel, "Res" + suffix, "", 10, t.textPrimary, TextAnchor.MiddleCenter, false);
                PlaceRow(row.ResLabel.rectTransform, y - RowHeight - 2f, ResHeight);
            }
            list.Add(row);
        }
        _frames[panel.name] = list;
    }

    /// <summary>Spans the panel's width less 4 each side, height tall, its top y below the panel's top.</summary>
    private static void PlaceRow(RectTransform rt, float y, float height)
    {
        rt.anchorMin = new Vector2(0f, 1f);
        rt.anchorMax = Vector2.one;
        rt.pivot = new Vector2(0.5f, 1f);
        rt.sizeDelta = new Vector2(-8f, height);
        rt.anchoredPosition = new Vector2(0f, y);
    }

    /// <summary>A click on a frame targets its unit, as UnitFramesUI does; in edit mode the mouse moves panels.</summary>
    private void OnFrameClicked(UnitRow row)
    {
        if (EditMode || row.Unit == null)
            return;
        GetComponent<TargetingSystem>()?.SetTarget(row.Unit);
    }

    /// <summary>Reads the profile's binds again and shows them on the slots.</summary>
    public void ReloadBindsFromProfile()
    {
        _sysBinds.Clear();
        _slotBinds.Clear();
        foreach (HudBindEntry b in HudProfile.Current.binds)
        {
            if (b == null || b.target == null || b.chord.IsEmpty)
                continue;
            string[] parts = b.target.Split(':');
            if (parts[0] == "slot" && parts.Length == 3 && int.TryParse(parts[2], out int index))
                _slotBinds.Add(new SlotBind { BarId = parts[1], Index = index, Chord = b.chord });
            else if (parts[0] == "sys" && !_sysBinds.ContainsKey(b.target))
                _sysBinds[b.target] = b.chord;
        }
        RefreshBars();
    }

    /// <summary>The slot's corner label: its key, or its number when key labels are off.</summary>
    private string KeyLabel(string barId, int index)
    {
        if (!HudProfile.ShowSlotKeyLabels)
            return (index + 1).ToString();
        foreach (SlotBind b in _slotBinds)
        {
            if (b.BarId == barId && b.Index == index)
                return b.Chord.Label();
        }
        return "";
    }

    /// <summary>Puts an ability (null clears) in a bar slot and saves the profile.</summary>
    public void SetSlotAbility(string barId, int index, string abilityId)
    {
        HudPanelState state = HudProfile.GetPanel(barId);
        if (index < 0 || index >= Mathf.Max(state.slots, state.abilityIds.Length))
            return;
        if (index >= state.abilityIds.Length)
            System.Array.Resize(ref state.abilityIds, state.slots);
        state.abilityIds[index] = abilityId ?? "";
        HudProfile.Save();
        if (_bars.TryGetValue(barId, out HudActionBar bar) && index < bar.Slots.Count)
            bar.Slots[index].SetAbility(abilityId);
    }

    /// <summary>
    /// Casts the slot's ability through CombatAbilityBridge. A held cast modifier redirects it to
    /// self or a party member: the target is swapped for the press and put back after.
    /// </summary>
    public void ActivateSlot(string barId, int index)
    {
        HudPanelState state = HudProfile.GetPanel(barId);
        string abilityId = index >= 0 && index < state.abilityIds.Length ? state.abilityIds[index] : null;
        var bridge = GetComponent<CombatAbilityBridge>();
        if (string.IsNullOrEmpty(abilityId) || bridge == null)
            return;

        int redirect = HudCastModifiers.ResolveRedirect();
        Health to = redirect < 0 ? GetComponent<Health>()
            : redirect > 0 ? HudCastModifiers.GetPartyMember(gameObject, redirect) : null;
        var targeting = GetComponent<TargetingSystem>();
        if (to == null || targeting == null)
        {
            bridge.TryActivate(abilityId);
            return;
        }
        Health previous = targeting.CurrentTarget;
        targeting.SetTarget(to);
        bridge.TryActivate(abilityId);
        targeting.SetTarget(previous);
    }

    /// <summary>The next chord pressed is saved as this bind (Escape cancels).</summary>
    public void BeginListenBind(string bindId)
    {
        _listenBind = bindId;
    }

    public void SetSpellbookVisible(bool visible)
    {
        _spellbookOpen = visible;
        HudSpellTooltip.Hide();
        if (_panels.TryGetValue("spellbook", out RectTransform book))
            book.gameObject.SetActive(ShouldShowPanel("spellbook"));
    }

    /// <summary>
    /// Bars follow Configure's showBars, the spellbook shows while opened, the cast bar while a
    /// cast runs or in edit mode; the rest by the profile's visible flag.
    /// </summary>
    public bool ShouldShowPanel(string panelId)
    {
        if (IsBar(panelId) && !_showBars)
            return false;
        if (panelId == "spellbook")
            return _spellbookOpen;
        if (!HudProfile.GetPanel(panelId).visible)
            return false;
        if (panelId == "castbar")
        {
            var bridge = GetComponent<CombatAbilityBridge>();
            return EditMode || (bridge != null && bridge.IsCasting);
        }
        return true;
    }

    /// <summary>The panel picked in edit mode comes to the front.</summary>
    public void NotifyPanelSelected(string panelId)
    {
        if (_panels.TryGetValue(panelId, out RectTransform panel))
            panel.SetAsLastSibling();
    }

    /// <summary>Writes the panel's position and scale back to the profile and saves it.</summary>
    public void CommitPanelTransform(string panelId, RectTransform rt)
    {
        HudPanelState state = HudProfile.GetPanel(panelId);
        state.posX = rt.anchoredPosition.x;
        state.posY = rt.anchoredPosition.y;
        state.scale = rt.localScale.x;
        HudProfile.Save();
    }

    private void Update()
    {
        if (Instance != this || _canvas == null)
            return;
        ReadBinds();
        Refresh();
    }

    private void ReadBinds()
    {
        // No chord fires while the chat has focus, nor in the frame Enter sent the message.
        bool chatBusy = ChatFocused || _chatWasFocused;
        _chatWasFocused = ChatFocused;
        if (chatBusy || (OptionsMenu.Instance != null && OptionsMenu.Instance.IsListening))
            return;

        if (_listenBind != null)
        {
            ListenBind();
            return;
        }

        // Left Alt+U, UnitFramesUI's unlock key, does the same, since this HUD takes over its frames.
        Keyboard kb = Keyboard.current;
        if (Pressed(HudProfile.SysEdit) || (kb != null && kb.uKey.wasPressedThisFrame && kb.leftAltKey.isPressed))
            SetEditMode(!EditMode);
        if (Pressed(HudProfile.SysChat))
            _chat?.FocusInput();

        var targeting = GetComponent<TargetingSystem>();
        if (targeting != null)
        {
            // TargetingSystem reads Tab and X itself; these binds act here only when moved to
            // other keys, so one press never cycles twice.
            if (Pressed(HudProfile.SysTarget) && !ReadByTargeting(HudProfile.SysTarget))
                targeting.CycleTarget();
            if (Pressed(HudProfile.SysClear) && !ReadByTargeting(HudProfile.SysClear))
                targeting.ClearTarget();
            // Shift+F also matches plain F (Shift is a cast modifier), so clearing is checked first.
            if (Pressed(HudProfile.SysClearFocus))
                targeting.ClearFocus();
            else if (Pressed(HudProfile.SysFocus))
            {
                if (targeting.CurrentTarget != null)
                    targeting.FocusCurrentTarget();
                else
                    targeting.SetFocus(null);
            }
        }

        foreach (SlotBind b in _slotBinds.ToArray())
        {
            if (b.Chord.WasPressedThisFrame())
                ActivateSlot(b.BarId, b.Index);
        }
    }

    private bool Pressed(string sysId) => _sysBinds.TryGetValue(sysId, out HudKeyChord c) && c.WasPressedThisFrame();

    private bool ReadByTargeting(string sysId)
    {
        HudKeyChord c = _sysBinds[sysId];
        return c.kind == HudKeyChord.DeviceKind.Key && c.key == (sysId == HudProfile.SysTarget ? Key.Tab : Key.X);
    }

    private void ListenBind()
    {
        Keyboard kb = Keyboard.current;
        if (kb != null && kb.escapeKey.wasPressedThisFrame)
        {
            _listenBind = null;
            return;
        }
        if (!HudKeyChord.TryCapture(out HudKeyChord chord))
            return;
        string target = _listenBind;
        _listenBind = null;
        List<HudBindEntry> binds = HudProfile.Current.binds;
        binds.RemoveAll(b => b != null && b.target == target);
        binds.Add(new HudBindEntry { target = target, chord = chord });
        HudProfile.Save();
        ReloadBindsFromProfile();
    }

    private void Refresh()
    {
        foreach (KeyValuePair<string, RectTransform> p in _panels)
        {
            bool visible = ShouldShowPanel(p.Key);
            if (p.Value.gameObject.activeSelf != visible)
                p.Value.gameObject.SetActive(visible);
        }
        RefreshBars();
        _swing?.Tick();

        var bridge = GetComponent<CombatAbilityBridge>();
        if (_castFill != null && bridge != null)
        {
            _castFill.fillAmount = bridge.CastProgress;
            _castLabel.text = bridge.IsCasting ? $"{bridge.CastLabel} {bridge.CastProgress * 100f:0}%" : "";
        }

        var targeting = GetComponent<TargetingSystem>();
        Health target = targeting != null ? targeting.CurrentTarget : null;
        Health focus = targeting != null ? targeting.FocusTarget : null;
        RefreshFrame("frame_player", new List<Health> { GetComponent<Health>() }, "");
        RefreshFrame("frame_target", new List<Health> { target }, "No Target");
        RefreshFrame("frame_focus", new List<Health> { focus }, "No Focus");
        RefreshFrame("frame_party", FindUnits(true), "");
        RefreshFrame("frame_enemies", FindUnits(false), "");

        _bindHint.text = _listenBind != null ? $"Press a key for {_listenBind}…  Esc = cancel"
            : EditMode ? "EDIT HUD — drag panels · right-click a slot to bind · Alt+Z lock" : "";
    }

    private void RefreshBars()
    {
        var bridge = GetComponent<CombatAbilityBridge>();
        foreach (HudActionBar bar in _bars.Values)
            bar.Refresh(bridge, KeyLabel);
    }

    /// <summary>Living allies (party) or enemies, by UnitFramesUI's rules for its lists.</summary>
    private List<Health> FindUnits(bool allies)
    {
        var units = new List<Health>();
        var myNet = GetComponent<NetworkPlayerController>();
        foreach (TeamMember tm in FindObjectsByType<TeamMember>(FindObjectsSortMode.None))
        {
            Health hp = tm.GetComponent<Health>();
            if (hp == null || hp.IsDead || tm.gameObject == gameObject || (allies ? !tm.IsAlly : !tm.IsEnemy))
                continue;
            if (allies)
            {
                var net = tm.GetComponent<NetworkPlayerController>();
                if (tm.GetComponent<PlayerMove>() != null ||
                    (net != null && (myNet == null || !myNet.InParty || net.PartyId != myNet.PartyId)))
                    continue;
            }
            units.Add(hp);
        }
        return units;
    }

    /// <summary>Fills the frame's rows with the units; an empty single frame shows its placeholder.</summary>
    private void RefreshFrame(string panelId, List<Health> units, string empty)
    {
        if (!_frames.TryGetValue(panelId, out List<UnitRow> rows))
            return;
        for (int i = 0; i < rows.Count; i++)
        {
            UnitRow row = rows[i];
            row.Unit = i < units.Count && units[i] != null && !units[i].IsDead ? units[i] : null;
            bool show = row.Unit != null || (rows.Count == 1 && empty.Length > 0);
            GameObject go = row.Label.transform.parent.gameObject;
            if (go.activeSelf != show)
                go.SetActive(show);
            ISecondaryResource res = row.Unit != null && row.ResLabel != null ? ClassResourceOf(row.Unit) : null;
            if (row.ResLabel != null && row.ResLabel.gameObject.activeSelf != (res != null))
            {
                row.ResLabel.gameObject.SetActive(res != null);
                row.ResFill.transform.parent.gameObject.SetActive(res != null);
            }
            if (res != null)
            {
                row.ResFill.color = res.FillColor;
                row.ResFill.fillAmount = res.Normalized;
                row.ResLabel.text = $"{res.DisplayName} {res.Current:0}/{res.Max:0}";
            }
            if (row.Unit == null)
            {
                row.Label.text = empty;
                row.Fill.fillAmount = 0f;
                continue;
            }
            TeamMember tm = row.Unit.GetComponent<TeamMember>();
            string name = tm != null && !string.IsNullOrEmpty(tm.displayName) ? tm.displayName : row.Unit.name;
            row.Label.text = $"{name}  {row.Unit.Current:0}/{row.Unit.Max:0}";
            row.Fill.fillAmount = row.Unit.Normalized;
        }
    }

    /// <summary>The unit's enabled class resource (ClassLoadout turns the unused one off), or null.</summary>
    private static ISecondaryResource ClassResourceOf(Health unit)
    {
        foreach (ISecondaryResource r in unit.GetComponents<ISecondaryResource>())
            if (r is Behaviour b && b.enabled)
                return r;
        return null;
    }
}
