/*
 * Draws immediate-mode GUI unit frames: the local player and party allies in a stacked column, the
 * current target with buffs and debuffs, and a list of living enemies. The player's Health,
 * ManaResource and TargetingSystem are looked up on the same GameObject. A layout-unlock flag,
 * toggled by Left Alt+U or shared through GameUiSettings, lets each of the three sections be
 * dragged. Positions are saved to PlayerPrefs on drop and on relock, and read back in Start. While
 * locked, clicking a frame that has a click target retargets through TargetingSystem. Preview mode
 * replaces live units with fixed sample frames.
 */
using System;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Player / target / enemy frames. Left Alt+U toggles layout unlock.
/// </summary>
public class UnitFramesUI : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key prefixes; SavePos and LoadPos append "_x" and "_y" to each, so two float
    /// keys are stored per section.
    /// </summary>
    private const string PrefParty = "UF_Party";
    private const string PrefTarget = "UF_Target";
    private const string PrefEnemy = "UF_EnemyList";

    /// <summary>
    /// Pixel sizes of one frame per section; the hit test, drag clamping and row spacing all derive
    /// from these.
    /// </summary>
    [SerializeField] private Vector2 partySize = new Vector2(220f, 70f);
    [SerializeField] private Vector2 targetSize = new Vector2(250f, 78f);
    [SerializeField] private Vector2 enemySize = new Vector2(200f, 54f);

    private Health _playerHealth;
    private ManaResource _playerMana;
    private TargetingSystem _targeting;

    /// <summary>
    /// Mirrors GameUiSettings.LayoutEditMode each frame; while true, frames ignore targeting clicks
    /// and HandleDrag draws borders and accepts drags.
    /// </summary>
    private bool _unlocked;
    /// <summary>
    /// Id of the section being dragged ("party", "target" or "enemies"), or null; only one section
    /// moves at a time.
    /// </summary>
    private string _dragId;
    /// <summary>
    /// Mouse position minus the grabbed rect's top-left at press time, so the frame keeps its
    /// offset under the cursor instead of jumping.
    /// </summary>
    private Vector2 _dragOffset;
    private Vector2 _partyPos;
    private Vector2 _targetPos;
    private Vector2 _enemyListPos;
    /// <summary>
    /// Set in Awake, so the last instance to wake wins; OnDestroy clears it only if it still points
    /// here.
    /// </summary>
    public static UnitFramesUI Instance { get; private set; }

    public void SetPreviewMode(bool on) => _previewMode = on;
    private bool _previewMode;

    private void Awake()
    {
        Instance = this;
        _playerHealth = GetComponent<Health>();
        _playerMana = GetComponent<ManaResource>();
        _targeting = GetComponent<TargetingSystem>();
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    private void Start()
    {
        _partyPos = LoadPos(PrefParty, new Vector2(20f, 20f));
        // Default target x is centred less 115; with a 1920-wide screen that is 960 - 115 = 845,
        // and Max keeps it at least 20 on narrow screens.
        _targetPos = LoadPos(PrefTarget, new Vector2(Mathf.Max(20f, Screen.width * 0.5f - 115f), 20f));
        _enemyListPos = LoadPos(PrefEnemy, new Vector2(Mathf.Max(20f, Screen.width - 200f), 20f));
    }

    /// <summary>
    /// Reports whether a GUI-space point lies over any section's full footprint. With default sizes
    /// the party area is 220 by 70*3+12 = 222, and the target area extends 22 above and below the
    /// frame to cover the buff and debuff rows. The enemy area is a 22-pixel header plus four
    /// 60-pixel rows, 262 in all.
    /// </summary>
    public bool HitTestGuiPoint(Vector2 guiPoint)
    {
        Rect toolbar = new Rect(Screen.width - 168f, Screen.height - 36f, 148f, 26f);
        if (toolbar.Contains(guiPoint))
            return true;

        Rect party = new Rect(_partyPos.x, _partyPos.y, partySize.x, partySize.y * 3f + 12f);
        if (party.Contains(guiPoint))
            return true;

        Rect tgt = new Rect(_targetPos.x, _targetPos.y - 22f, targetSize.x, targetSize.y + 44f);
        if (tgt.Contains(guiPoint))
            return true;

        float h = 22f + (enemySize.y + 6f) * 4f;
        Rect list = new Rect(_enemyListPos.x, _enemyListPos.y, enemySize.x, h);
        if (list.Contains(guiPoint))
            return true;

        return false;
    }

    private void Update()
    {
        // Keyboard.current can be null when no keyboard is present, hence the check.
        Keyboard kb = Keyboard.current;
        if (kb != null && kb.uKey.wasPressedThisFrame && kb.leftAltKey.isPressed)
            ToggleUnlock();

        // Picks up lock or unlock changes made through GameUiSettings elsewhere, without saving.
        if (GameUiSettings.LayoutEditMode != _unlocked)
            _unlocked = GameUiSettings.LayoutEditMode;
    }

    public void ToggleUnlock() => SetUnlocked(!_unlocked);

    /// <summary>
    /// Clearing _dragId ends any drag in progress. Positions are written only when locking, so a
    /// relock persists wherever frames were left.
    /// </summary>
    public void SetUnlocked(bool on)
    {
        _unlocked = on;
        _dragId = null;
        GameUiSettings.SetLayoutEditMode(on);
        if (!_unlocked)
            SaveAll();
    }

    /// <summary>
    /// OnGUI runs once per IMGUI event (layout, repaint, mouse), so everything here is rebuilt and
    /// redrawn each call. Nothing is drawn while the canvas HUD is active.
    /// </summary>
    private void OnGUI()
    {
        if (HudController.IsCanvasHudActive)
            return;

        Event e = Event.current;
        Vector2 mouse = e != null ? e.mousePosition : Vector2.zero;
        DrawToolbar(mouse);

        // Components are looked up again if missing, because they may be added after Awake.
        if (_playerHealth == null)
            _playerHealth = GetComponent<Health>();
        if (_playerMana == null)
            _playerMana = GetComponent<ManaResource>();
        if (_targeting == null)
            _targeting = GetComponent<TargetingSystem>();

        // Draws world-space auras above every living TeamMember, friend or foe, at a 2.55 height
        // offset.
        foreach (TeamMember tm in FindObjectsByType<TeamMember>(FindObjectsSortMode.None))
        {
            if (tm == null)
                continue;
            Health hp = tm.GetComponent<Health>();
            if (hp == null || hp.IsDead)
                continue;
            StatusUi.DrawWorldAuras(tm.transform, 2.55f);
        }

        Rect r = new Rect(_partyPos.x, _partyPos.y, partySize.x, partySize.y);
        // Only the first party frame's rect is the drag handle. The returned rect already carries
        // any position change from this event, so the column is drawn where the mouse left it.
        r = HandleDrag("party", r, ref _partyPos, mouse);

        float yParty = r.y;
        Rect playerFrame = new Rect(r.x, yParty, partySize.x, partySize.y);
        ClassLoadout loadout = GetComponent<ClassLoadout>();
        string playerTitle = "You — " + (loadout != null ? PlayerClassInfo.DisplayName(loadout.CurrentClass) : "DPS");
        // Accent by role: green for healers, orange for melee DPS, blue otherwise, and blue when
        // there is no ClassLoadout.
        Color playerAccent = loadout != null && PlayerClassInfo.IsHealerRole(loadout.CurrentClass)
            ? new Color(0.25f, 0.85f, 0.45f)
            : loadout != null && PlayerClassInfo.IsMeleeDps(loadout.CurrentClass)
                ? new Color(0.9f, 0.45f, 0.2f)
                : new Color(0.2f, 0.55f, 0.95f);
        Health selP = _targeting != null ? _targeting.CurrentTarget : null;
        // The player's own frame is its click target, so clicking it while locked targets self;
        // selected is true when the current target is the player's Health.
        DrawUnitFrame(playerFrame, playerTitle, _playerHealth, _playerMana, playerAccent,
            selP == _playerHealth, _playerHealth, drawInlineAuras: true);
        yParty += partySize.y + 6f;

        if (_previewMode)
        {
            DrawUnitFrame(new Rect(r.x, yParty, partySize.x, partySize.y), "Ally — Healer", null, null,
                new Color(0.25f, 0.85f, 0.45f), false, null);
            yParty += partySize.y + 6f;
            DrawUnitFrame(new Rect(r.x, yParty, partySize.x, partySize.y), "Ally — DPS", null, null,
                new Color(0.2f, 0.55f, 0.95f), false, null);
        }
        else
        {
            // Allies are listed after the player, 76 pixels apart with the default height. An ally
            // is skipped if it is this object, carries a PlayerMove component, or is dead. A
            // networked ally is also skipped unless the local player is in a party with the same
            // PartyId. Allies without a NetworkPlayerController are always listed.
            NetworkPlayerController myNet = GetComponent<NetworkPlayerController>();
            foreach (TeamMember tm in FindObjectsByType<TeamMember>(FindObjectsSortMode.None))
            {
                if (!tm.IsAlly || tm.gameObject == gameObject)
                    continue;
                if (tm.GetComponent<PlayerMove>() != null)
                    continue;
                NetworkPlayerController tmNet = tm.GetComponent<NetworkPlayerController>();
                if (tmNet != null && (myNet == null || !myNet.InParty || tmNet.PartyId != myNet.PartyId))
                    continue;

                Health hp = tm.GetComponent<Health>();
                ManaResource mana = tm.GetComponent<ManaResource>();
                if (hp == null || hp.IsDead)
                    continue;

                string role = tm.role == ClassRole.Healer ? "Healer" : "DPS";
                string memberTitle = string.IsNullOrEmpty(tm.displayName) ? role : tm.displayName + " — " + role;
                Color accent = tm.role == ClassRole.Healer
                    ? new Color(0.25f, 0.85f, 0.45f)
                    : new Color(0.2f, 0.55f, 0.95f);
                Rect memberRect = new Rect(r.x, yParty, partySize.x, partySize.y);
                DrawUnitFrame(memberRect, memberTitle, hp, mana, accent, selP == hp, hp, drawInlineAuras: true);
                yParty += partySize.y + 6f;
            }
        }

        Rect tr = new Rect(_targetPos.x, _targetPos.y, targetSize.x, targetSize.y);
        // The target frame is dragged by its own rect.
        tr = HandleDrag("target", tr, ref _targetPos, mouse);

        if (_previewMode)
        {
            DrawEmptyFrame(tr, "Target (preview)");
        }
        else if (selP != null && !selP.IsDead)
        {
            string title = selP.name;
            TeamMember tmSel = selP.GetComponent<TeamMember>();
            if (tmSel != null && !string.IsNullOrEmpty(tmSel.displayName))
                title = tmSel.displayName;

            StatusUi.DrawBuffsAbove(tr, selP.gameObject);

            Color accent = TargetingSystem.IsEnemyUnit(selP)
                ? new Color(0.9f, 0.25f, 0.2f)
                : new Color(0.25f, 0.75f, 0.4f);
            // The click target is null, so clicking the target frame never changes the target.
            // Inline auras are off because buffs and debuffs are drawn above and below instead.
            DrawUnitFrame(tr, title, selP, selP.GetComponent<ManaResource>(), accent, true, null,
                drawInlineAuras: false);
            StatusUi.DrawDebuffsBelow(tr, selP.gameObject);
        }
        else
        {
            DrawEmptyFrame(tr, "No Target");
        }

        Rect listR = new Rect(_enemyListPos.x, _enemyListPos.y, enemySize.x, 22f);
        // The enemy section is dragged by its 22-pixel header only; DrawEnemyFrames lays rows out
        // from _enemyListPos, which HandleDrag has just updated.
        listR = HandleDrag("enemies", listR, ref _enemyListPos, mouse);
        DrawHeader(listR, "Enemies");
        DrawEnemyFrames(selP);
    }

    private void DrawToolbar(Vector2 mouse)
    {
        if (!_unlocked)
            return;

        GUIStyle tag = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.LowerCenter,
            fontSize = 12,
            fontStyle = FontStyle.Bold
        };
        tag.normal.textColor = new Color(1f, 0.85f, 0.2f);
        GUI.Label(
            new Rect(0f, Screen.height - 58f, Screen.width, 20f),
            "UI EDIT — sleep frames & spellbar  ·  Options → Lock wanneer klaar",
            tag);
    }

    /// <summary>
    /// While unlocked, draws a yellow border 2 pixels outside the rect and runs a press, drag,
    /// release cycle on the left mouse button. Each step calls e.Use(), which marks the event used,
    /// so later sections in the same OnGUI pass ignore it; where rects overlap, the section handled
    /// first takes the press. Example: a press at (50,30) on a rect at (20,20) stores offset
    /// (30,10), and dragging to (300,200) moves pos to (270,190). Release clears the drag and saves
    /// all positions.
    /// </summary>
    private Rect HandleDrag(string id, Rect rect, ref Vector2 pos, Vector2 mouse)
    {
        if (!_unlocked)
            return rect;

        Event e = Event.current;
        GUI.color = new Color(1f, 0.85f, 0.2f, 0.9f);
        GUI.DrawTexture(new Rect(rect.x - 2f, rect.y - 2f, rect.width + 4f, rect.height + 4f), GuiUtil.White);
        GUI.color = Color.white;

        if (e != null && e.type == EventType.MouseDown && e.button == 0 && rect.Contains(e.mousePosition))
        {
            _dragId = id;
            _dragOffset = e.mousePosition - new Vector2(rect.x, rect.y);
            e.Use();
        }

        if (_dragId == id && e != null && e.type == EventType.MouseDrag)
        {
            pos = e.mousePosition - _dragOffset;
            // Keeps the whole rect on screen; with width 1920 and a 220-wide party frame, x stays
            // within 0 to 1700.
            pos.x = Mathf.Clamp(pos.x, 0f, Screen.width - rect.width);
            pos.y = Mathf.Clamp(pos.y, 0f, Screen.height - rect.height);
            e.Use();
        }

        if (e != null && e.type == EventType.MouseUp && e.button == 0 && _dragId == id)
        {
            _dragId = null;
            SaveAll();
            e.Use();
        }

        return new Rect(pos.x, pos.y, rect.width, rect.height);
    }

    /// <summary>
    /// Draws one frame: background, optional selection border, left accent stripe, title, and
    /// health and mana bars. When locked, a left press inside the rect targets clickTarget and
    /// consumes the event. A null clickTarget makes the frame unclickable. Returns whether this
    /// call handled such a click.
    /// </summary>
    private bool DrawUnitFrame(
        Rect rect,
        string title,
        Health health,
        ManaResource mana,
        Color accent,
        bool selected,
        Health clickTarget,
        bool drawInlineAuras = true)
    {
        Event e = Event.current;
        bool clicked = false;

        if (!_unlocked && clickTarget != null && e != null && e.type == EventType.MouseDown && e.button == 0 &&
            rect.Contains(e.mousePosition))
        {
            clicked = true;
            if (_targeting == null)
                _targeting = GetComponent<TargetingSystem>();
            _targeting?.SetTarget(clickTarget);
            e.Use();
        }

        GUI.color = selected
            ? new Color(0.22f, 0.16f, 0.04f, 0.96f)
            : new Color(0.02f, 0.02f, 0.04f, 0.92f);
        GUI.DrawTexture(rect, GuiUtil.White);

        if (selected)
        {
            // Selection draws a 3-pixel gold border on all four sides and a "TARGET" label in the
            // 16 pixels above the frame.
            const float t = 3f;
            GUI.color = new Color(1f, 0.88f, 0.12f, 1f);
            GUI.DrawTexture(new Rect(rect.x, rect.y, rect.width, t), GuiUtil.White);
            GUI.DrawTexture(new Rect(rect.x, rect.yMax - t, rect.width, t), GuiUtil.White);
            GUI.DrawTexture(new Rect(rect.x, rect.y, t, rect.height), GuiUtil.White);
            GUI.DrawTexture(new Rect(rect.xMax - t, rect.y, t, rect.height), GuiUtil.White);
            GuiUtil.LabelOutlined(new Rect(rect.x, rect.y - 16f, rect.width, 16f), "TARGET", 11,
                TextAnchor.MiddleCenter, new Color(1f, 0.9f, 0.2f), Color.black);
        }

        GUI.color = accent;
        GUI.DrawTexture(new Rect(rect.x, rect.y, 5f, rect.height), GuiUtil.White);

        // The title starts 12 pixels in to clear the 5-pixel accent stripe.
        string displayTitle = selected ? "► " + title : title;
        GuiUtil.LabelOutlined(
            new Rect(rect.x + 12f, rect.y + 2f, rect.width - 16f, 18f),
            displayTitle, 13, TextAnchor.UpperLeft, Color.white, Color.black);

        // Reddish accents get a red health fill, others green. Enemy target (0.9, 0.25, 0.2) and
        // enemy healer (0.75, 0.35, 0.55) give red. Melee orange (0.9, 0.45, 0.2) gives green,
        // since g is not below 0.45.
        Color hpFill = accent.r > 0.55f && accent.g < 0.45f
            ? new Color(0.9f, 0.16f, 0.12f)
            : new Color(0.2f, 0.78f, 0.28f);

        if (health != null)
        {
            float barX = rect.x + 10f;
            float barW = rect.width - 16f;
            float barY = rect.y + 22f;
            // Health is 14 pixels tall with a mana bar and 16 without. Mana then sits 3 pixels
            // below, at barY+17. Inline auras go 18 pixels below the health bar with mana, or 4
            // pixels below without.
            float hpH = mana != null ? 14f : 16f;

            DrawFillBar(
                new Rect(barX, barY, barW, hpH),
                health.Normalized,
                new Color(0.08f, 0.02f, 0.02f),
                hpFill,
                string.Format("{0:0}/{1:0}", health.Current, health.Max));

            if (mana != null)
            {
                DrawFillBar(
                    new Rect(barX, barY + hpH + 3f, barW, 11f),
                    mana.Normalized,
                    new Color(0.04f, 0.06f, 0.14f),
                    new Color(0.3f, 0.5f, 1f),
                    string.Format("{0:0}/{1:0}", mana.Current, mana.Max));
            }

            if (drawInlineAuras)
            {
                float auraY = mana != null ? barY + hpH + 18f : barY + hpH + 4f;
                StatusUi.DrawAuras(new Rect(barX, auraY, barW, 16f), health.gameObject, compact: true);
            }
        }
        else
        {
            // With no Health, fixed bars at 85% and 70% fill with fixed labels are drawn; preview
            // frames rely on this.
            float barX = rect.x + 10f;
            float barW = rect.width - 16f;
            float barY = rect.y + 22f;
            DrawFillBar(new Rect(barX, barY, barW, 14f), 0.85f,
                new Color(0.08f, 0.02f, 0.02f), hpFill, "100/100");
            DrawFillBar(new Rect(barX, barY + 17f, barW, 11f), 0.7f,
                new Color(0.04f, 0.06f, 0.14f), new Color(0.3f, 0.5f, 1f), "70/100");
        }

        return clicked;
    }
    /// <summary>
    /// Dimmed placeholder for the target slot. GUI.color is reset to white after use so later
    /// drawing is not tinted.
    /// </summary>
    private void DrawEmptyFrame(Rect rect, string text)
    {
        GUI.color = new Color(0.05f, 0.05f, 0.07f, 0.65f);
        GUI.DrawTexture(rect, GuiUtil.White);
        GUI.color = new Color(0.6f, 0.6f, 0.65f);
        GUIStyle gs = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 13 };
        gs.normal.textColor = new Color(0.65f, 0.65f, 0.7f);
        GUI.Label(rect, text, gs);
        GUI.color = Color.white;
    }

    private void DrawHeader(Rect rect, string text)
    {
        GUI.color = new Color(0.08f, 0.08f, 0.1f, 0.85f);
        GUI.DrawTexture(rect, GuiUtil.White);
        GUIStyle gs = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.MiddleLeft,
            fontSize = 12,
            fontStyle = FontStyle.Bold
        };
        gs.normal.textColor = new Color(0.9f, 0.9f, 0.9f);
        GUI.color = Color.white;
        GUI.Label(new Rect(rect.x + 8f, rect.y, rect.width - 8f, rect.height), text, gs);
    }

    /// <summary>
    /// Fill width is the rect width times fill01 clamped to 0..1, so out-of-range values never
    /// spill past the bar; 0.85 of a 204-wide bar fills 173.4. The label is drawn in black offset
    /// one pixel left and right, then in white on top, for an outline. The caller's GUI.color is
    /// restored at the end.
    /// </summary>
    private static void DrawFillBar(
        Rect rect,
        float fill01,
        Color bg,
        Color fill,
        string label)
    {
        Color prev = GUI.color;
        GUI.color = bg;
        GUI.DrawTexture(rect, GuiUtil.White);
        GUI.color = fill;
        GUI.DrawTexture(new Rect(rect.x, rect.y, rect.width * Mathf.Clamp01(fill01), rect.height), GuiUtil.White);

        GUIStyle s = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.MiddleCenter,
            fontSize = 12,
            fontStyle = FontStyle.Bold
        };
        s.normal.textColor = Color.white;
        GUI.color = Color.black;
        GUI.Label(new Rect(rect.x - 1f, rect.y, rect.width, rect.height), label, s);
        GUI.Label(new Rect(rect.x + 1f, rect.y, rect.width, rect.height), label, s);
        GUI.color = Color.white;
        GUI.Label(rect, label, s);
        GUI.color = prev;
    }

    /// <summary>
    /// All three sections are written together, so dropping one section also persists the others'
    /// current positions.
    /// </summary>
    private void SaveAll()
    {
        SavePos(PrefParty, _partyPos);
        SavePos(PrefTarget, _targetPos);
        SavePos(PrefEnemy, _enemyListPos);
    }

    /// <summary>
    /// Only the "_x" key decides whether a saved position exists; the "_y" value is read with
    /// GetFloat's default if absent.
    /// </summary>
    private static Vector2 LoadPos(string key, Vector2 fallback)
    {
        if (!PlayerPrefs.HasKey(key + "_x"))
            return fallback;
        return new Vector2(PlayerPrefs.GetFloat(key + "_x"), PlayerPrefs.GetFloat(key + "_y"));
    }

    private static void SavePos(string key, Vector2 pos)
    {
        PlayerPrefs.SetFloat(key + "_x", pos.x);
        PlayerPrefs.SetFloat(key + "_y", pos.y);
        // Flushes to storage on every call, so SaveAll flushes three times.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Enemy rows begin 24 pixels below the section top, clearing the 22-pixel header by 2, and
    /// step by the frame height plus 6 (60 with defaults). Preview mode draws three fixed frames
    /// and returns early.
    /// </summary>
    private void DrawEnemyFrames(Health selected)
    {
        if (_previewMode)
        {
            const float yStart = 24f;
            string[] titles = { "Enemy — DPS", "Enemy — Healer", "Enemy — DPS" };
            Color[] accents =
            {
                new Color(0.75f, 0.2f, 0.15f),
                new Color(0.75f, 0.35f, 0.55f),
                new Color(0.75f, 0.2f, 0.15f)
            };
            float y = _enemyListPos.y + yStart;
            for (int i = 0; i < titles.Length; i++)
            {
                Rect rect = new Rect(_enemyListPos.x, y, enemySize.x, enemySize.y);
                DrawUnitFrame(rect, titles[i], null, null, accents[i], false, null);
                y += enemySize.y + 6f;
            }
            return;
        }

        TeamMember[] all = FindObjectsByType<TeamMember>(FindObjectsSortMode.None);
        float rowY = _enemyListPos.y + 24f;

        foreach (TeamMember tm in all)
        {
            if (!tm.IsEnemy)
                continue;

            Health hp = tm.GetComponent<Health>();
            if (hp == null || hp.IsDead)
                continue;

            // Falls back to the GameObject name when displayName is empty. Roles other than Healer
            // or Dps get no suffix.
            string title = string.IsNullOrEmpty(tm.displayName) ? tm.name : tm.displayName;
            if (tm.role == ClassRole.Healer)
                title += " — Healer";
            else if (tm.role == ClassRole.Dps)
                title += " — DPS";

            Rect rect = new Rect(_enemyListPos.x, rowY, enemySize.x, enemySize.y);
            bool isTarget = selected == hp;
            Color accent = tm.role == ClassRole.Healer
                ? new Color(0.75f, 0.35f, 0.55f)
                : new Color(0.75f, 0.2f, 0.15f);

            // Each enemy frame targets its own Health when clicked while locked, and is
            // highlighted when it is the current selection.
            DrawUnitFrame(rect, title, hp, tm.GetComponent<ManaResource>(), accent, isTarget, hp);
            rowY += enemySize.y + 6f;
        }
    }
}
