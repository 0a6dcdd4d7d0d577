/*
 * Draws an immediate-mode action bar for whichever combat component the player is using, with a
 * cooldown sweep, a school-lock overlay, a keybind label and a timer on each ability slot, plus a
 * global-cooldown strip above the slots. OnGUI chooses the healer, melee or DPS layout. Each
 * layout calls BeginBar first, which loads the saved bar position once through EnsurePos and
 * applies layout-edit dragging, then draws its slots with Slot and DrawSlot. The bar position, the
 * drag flag and the grab offset persist across frames in fields. GameUiSettings saves the position
 * only when a drag ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpellUI : MonoBehaviour {
    /// <summary>
    /// Fetched in Awake and fetched again in OnGUI while still null, so components added later are
    /// picked up.
    /// </summary>
    DpsCombat _dps;
    MeleeCombat _melee;
    HealerCombat _healer;
    SchoolLock _locks;
    /// <summary>
    /// Keeps the bar visible even when every combat component is disabled, and stops an enabled
    /// healer or melee component from overriding the class when choosing the layout.
    /// </summary>
    bool _previewMode;
    /// <summary>
    /// Top-left corner of the bar in GUI coordinates, carried from frame to frame and updated by
    /// dragging.
    /// </summary>
    Vector2 _barPos;
    bool _dragging;
    Vector2 _dragOffset;
    /// <summary>
    /// Set once the saved position has been read, so later frames trust _barPos instead of
    /// reloading it.
    /// </summary>
    bool _posLoaded;

    public void SetPreviewMode(bool on)
    {
        _previewMode = on;
    }

    void Awake() {
        _dps = GetComponent<DpsCombat>();
        _melee = GetComponent<MeleeCombat>();
        _healer = GetComponent<HealerCombat>();
        _locks = GetComponent<SchoolLock>();
    }
    /// <summary>
    /// Default places the bar centred horizontally and size+36 above the bottom edge; e.g. 7 slots
    /// (total 426) on 1920x1080 gives x=747, y=990. Only the width of the first bar drawn is used,
    /// because later calls return early.
    /// </summary>
    void EnsurePos(float totalWidth, float size)
    {
        if (_posLoaded) return;
        float defaultX = (Screen.width - totalWidth) * 0.5f;
        float defaultY = Screen.height - size - 36f;
        _barPos = GameUiSettings.LoadSpellBarPos(new Vector2(defaultX, defaultY));
        _posLoaded = true;
    }
    void OnGUI() {
        // Nothing is drawn while the canvas HUD is active or while time is stopped (timeScale 0 or
        // below).
        if (HudController.IsCanvasHudActive) return;
        if (Time.timeScale <= 0f) return;
        if (_dps == null) _dps = GetComponent<DpsCombat>();
        if (_melee == null) _melee = GetComponent<MeleeCombat>();
        if (_healer == null) _healer = GetComponent<HealerCombat>();
        if (_locks == null) _locks = GetComponent<SchoolLock>();
        var loadout = GetComponent<ClassLoadout>();
        // Without a ClassLoadout the player is treated as the Dps class.
        PlayerClass cls = loadout != null ? loadout.CurrentClass : PlayerClass.Dps;

        bool showBar = _previewMode ||
                       (_dps != null && _dps.enabled) ||
                       (_melee != null && _melee.enabled) ||
                       (_healer != null && _healer.enabled);

        if (showBar) {
            // Healer is checked before melee, and melee before DPS. Outside preview mode an
            // enabled healer or melee component wins even against the class, so class Dps with
            // MeleeCombat enabled draws the melee bar; in preview mode only the class decides.
            if (cls == PlayerClass.Healer || (_healer != null && _healer.enabled && !_previewMode))
                DrawHealerBar();
            else if (cls == PlayerClass.Melee || (_melee != null && _melee.enabled && !_previewMode))
                DrawMeleeBar();
            else
                DrawDpsBar();
        }
    }

    /// <summary>
    /// Without a SchoolLock component every school reports 0, so no slot is drawn as locked.
    /// </summary>
    float LockLeft(SpellSchool school) {
        return _locks != null ? _locks.TimeLeft(school) : 0f;
    }

    /// <summary>
    /// Must run before any slot is drawn, because it may move the bar and consume this frame's
    /// mouse event. Width is size*slots + gap*(slots-1), e.g. 6 slots gives 324+40=364. Height adds
    /// 18 for the name row under the slots.
    /// </summary>
    Rect BeginBar(int slots, float size, float gap, out float total) {
        total = size * slots + gap * (slots - 1);
        EnsurePos(total, size);
        var bar = new Rect(_barPos.x, _barPos.y, total, size + 18f);
        HandleBarDrag(ref bar, total, size);
        // Writing the dragged rect back keeps the new position for the next frame even before it
        // is saved.
        _barPos = new Vector2(bar.x, bar.y);
        return bar;
    }
    /// <summary>
    /// Active only in layout edit mode, where a yellow frame marks the bar. A drag can start only
    /// on the slot squares, not on the name row.
    /// </summary>
    void HandleBarDrag(ref Rect bar, float total, float size) {
        if (!GameUiSettings.LayoutEditMode) return;
        var e = Event.current;
        GUI.color = new Color(1f, 0.85f, 0.2f, 0.85f);
        GUI.DrawTexture(new Rect(bar.x - 4f, bar.y - 4f, bar.width + 8f, bar.height + 8f), GuiUtil.White);
        GUI.color = Color.white;
        var slotsRect = new Rect(bar.x, bar.y, total, size);
        if (e != null && e.type == EventType.MouseDown && e.button == 0 && slotsRect.Contains(e.mousePosition)) {
            _dragging = true;
            // Stores where inside the bar the mouse grabbed, so the bar does not jump to put its
            // corner under the cursor.
            _dragOffset = e.mousePosition - new Vector2(bar.x, bar.y);
            e.Use();
        }
        if (_dragging && e != null && e.type == EventType.MouseDrag) {
            // Clamped so the bar stays on screen: x between 0 and Screen.width-total, y between 0
            // and Screen.height-size-20.
            bar.x = Mathf.Clamp(e.mousePosition.x - _dragOffset.x, 0f, Screen.width - total);
            bar.y = Mathf.Clamp(e.mousePosition.y - _dragOffset.y, 0f, Screen.height - size - 20f);
            e.Use();
        }
        if (_dragging && e != null && e.type == EventType.MouseUp && e.button == 0) {
            _dragging = false;
            // The position is persisted only on left-button release, not on every drag step.
            GameUiSettings.SaveSpellBarPos(new Vector2(bar.x, bar.y));
            e.Use();
        }
    }

    void DrawDpsBar() {
        const float size = 54f;
        const float gap = 8f;
        var bar = BeginBar(7, size, gap, out float total);
        float x0 = bar.x;
        float y = bar.y;
        var dps = _dps;
        bool dpsOn = dps != null && dps.enabled;
        // Lock times are read only while DpsCombat is enabled. Frost lock greys the first four
        // slots, Arcane greys Poly, and Kick and Trinket get 0, so they never show as locked.
        float iceL = dpsOn ? LockLeft(SpellSchool.Frost) : 0f;
        float arcL = dpsOn ? LockLeft(SpellSchool.Arcane) : 0f;
        DrawSlot(Slot(x0, y, size, gap, 0), KeybindManager.Label(KeybindManager.Action.DpsBolt), "Frostbolt",
                 new Color(0.25f, 0.75f, 1f),
                 dpsOn ? dps.BoltCooldownRemaining : 0f, dpsOn ? dps.BoltCooldown : 0.01f, false, iceL);
        DrawSlot(Slot(x0, y, size, gap, 1), KeybindManager.Label(KeybindManager.Action.DpsLance), "Lance",
                 new Color(0.55f, 0.9f, 1f),
                 dpsOn ? dps.LanceCooldownRemaining : 0f, dpsOn ? dps.LanceCooldown : 0.01f, false, iceL);
        DrawSlot(Slot(x0, y, size, gap, 2), KeybindManager.Label(KeybindManager.Action.DpsNova), "Nova",
                 new Color(0.4f, 0.7f, 1f),
                 dpsOn ? dps.NovaCooldownRemaining : 0f, dpsOn ? dps.NovaCooldown : 0.01f, false, iceL);
        DrawSlot(Slot(x0, y, size, gap, 3), KeybindManager.Label(KeybindManager.Action.DpsSnare), "Snare",
                 new Color(0.35f, 0.55f, 1f),
                 dpsOn ? dps.SnareCooldownRemaining : 0f, dpsOn ? dps.SnareCooldown : 0.01f, false, iceL);
        DrawSlot(Slot(x0, y, size, gap, 4), KeybindManager.Label(KeybindManager.Action.DpsKick), "Kick",
                 new Color(0.95f, 0.55f, 0.2f),
                 dpsOn ? dps.InterruptCooldownRemaining : 0f, dpsOn ? dps.InterruptCooldown : 0.01f, false, 0f);
        DrawSlot(Slot(x0, y, size, gap, 5), KeybindManager.Label(KeybindManager.Action.DpsPoly), "Poly",
                 new Color(1f, 0.7f, 0.9f),
                 dpsOn ? dps.PolyCooldownRemaining : 0f, dpsOn ? dps.PolyCooldown : 0.01f, false, arcL);
        // The trinket slot pulses only when the player is hard crowd-controlled and the trinket is
        // ready.
        bool trinketPulse = false;
        var ccDps = GetComponent<CrowdControl>();
        if (dpsOn && ccDps != null && ccDps.IsHardCCd && dps.TrinketReady)
            trinketPulse = true;
        DrawSlot(Slot(x0, y, size, gap, 6), KeybindManager.Label(KeybindManager.Action.DpsTrinket), "Trinket",
                 new Color(0.95f, 0.85f, 0.35f),
                 _dps != null && _dps.enabled ? _dps.TrinketCooldownRemaining : 0f,
                 _dps != null ? _dps.TrinketCooldown : 120f, trinketPulse, 0f);

        // The GCD strip is drawn only while a global cooldown is running.
        if (dpsOn && dps.OnGcd)
            DrawGcdBar(x0, y, total, dps.GcdRemaining, dps.GlobalCooldown);
    }

    void DrawMeleeBar() {
        const float size = 54f;
        const float gap = 8f;
        var bar = BeginBar(7, size, gap, out float total);
        float x0 = bar.x;
        float y = bar.y;
        var melee = _melee;
        bool meleeOn = melee != null && melee.enabled;
        // When MeleeCombat is off, the remaining time is 0, so the fixed fallback totals never
        // affect what is shown.
        DrawSlot(Slot(x0, y, size, gap, 0), KeybindManager.Label(KeybindManager.Action.MeleeStrike), "Strike",
                 new Color(0.9f, 0.55f, 0.3f),
                 meleeOn ? melee.StrikeCooldownRemaining : 0f, meleeOn ? melee.StrikeCooldown : 1f, false, 0f);
        DrawSlot(Slot(x0, y, size, gap, 1), KeybindManager.Label(KeybindManager.Action.MeleeSlam), "Slam",
                 new Color(0.95f, 0.35f, 0.2f),
                 meleeOn ? melee.SlamCooldownRemaining : 0f, meleeOn ? melee.SlamCooldown : 6f, false, 0f);
        DrawSlot(Slot(x0, y, size, gap, 2), KeybindManager.Label(KeybindManager.Action.MeleeWhirl), "Whirl",
                 new Color(0.85f, 0.75f, 0.35f),
                 meleeOn ? melee.WhirlCooldownRemaining : 0f, meleeOn ? melee.WhirlCooldown : 10f, false, 0f);
        DrawSlot(Slot(x0, y, size, gap, 3), KeybindManager.Label(KeybindManager.Action.MeleeHamstring), "Hamstr",
                 new Color(0.45f, 0.85f, 0.4f),
                 meleeOn ? melee.HamstringCooldownRemaining : 0f, meleeOn ? melee.HamstringCooldown : 8f, false, 0f);
        DrawSlot(Slot(x0, y, size, gap, 4), KeybindManager.Label(KeybindManager.Action.MeleeKick), "Kick",
                 new Color(0.95f, 0.55f, 0.2f),
                 meleeOn ? melee.KickCooldownRemaining : 0f, meleeOn ? melee.KickCooldown : 15f, false, 0f);
        DrawSlot(Slot(x0, y, size, gap, 5), KeybindManager.Label(KeybindManager.Action.MeleeStun), "Stun",
                 new Color(1f, 0.9f, 0.35f),
                 meleeOn ? melee.StunCooldownRemaining : 0f, meleeOn ? melee.StunCooldown : 30f, false, 0f);
        bool meleeTrinketPulse = false;
        var ccMelee = GetComponent<CrowdControl>();
        if (meleeOn && ccMelee != null && ccMelee.IsHardCCd && melee.TrinketReady)
            meleeTrinketPulse = true;
        DrawSlot(Slot(x0, y, size, gap, 6), KeybindManager.Label(KeybindManager.Action.MeleeTrinket), "Trinket",
                 new Color(0.95f, 0.85f, 0.35f),
                 meleeOn ? melee.TrinketCooldownRemaining : 0f, meleeOn ? melee.TrinketCooldown : 120f, meleeTrinketPulse, 0f);

        if (meleeOn && melee.OnGcd)
            DrawGcdBar(x0, y, total, melee.GcdRemaining, melee.GlobalCooldown);
    }

    void DrawHealerBar() {
        const float size = 54f;
        const float gap = 8f;
        // The healer bar has six slots. Unlike the DPS bar, the Holy lock is read whether or not
        // HealerCombat is enabled.
        var bar = BeginBar(6, size, gap, out float total);
        float x0 = bar.x;
        float y = bar.y;
        var healer = _healer;
        float holyL = LockLeft(SpellSchool.Holy);
        bool healerOn = healer != null && healer.enabled;
        var autoAttack = GetComponent<AutoAttack>();

        var slot0 = Slot(x0, y, size, gap, 0);
        bool wandOn = healerOn && autoAttack != null && autoAttack.IsEnabled;
        // Time to the next swing is (1 - progress) * swing length; e.g. progress 0.25 with a 2 s
        // swing shows 1.5. While auto-attack is on, wandOn also serves as the pulse flag, so the
        // slot glows.
        float wandCd = wandOn ? (1f - autoAttack.SwingProgress01) * autoAttack.SwingSeconds : 0f;
        float wandTotal = autoAttack != null ? autoAttack.SwingSeconds : 1.5f;
        DrawSlot(slot0, KeybindManager.Label(KeybindManager.Action.AutoAttack), "Wand",
                 new Color(0.95f, 0.75f, 0.35f),
                 wandCd, wandTotal, wandOn, 0f);
        // Clicking the wand slot toggles auto-attack. This is off in layout edit mode, where a
        // press on the slots starts a bar drag instead.
        if (healerOn && !GameUiSettings.LayoutEditMode)
            HandleSlotClick(slot0, () => autoAttack?.Toggle());

        DrawSlot(Slot(x0, y, size, gap, 1), KeybindManager.Label(KeybindManager.Action.HealFlash), "Flash",
                 new Color(0.35f, 0.95f, 0.55f),
                 healerOn ? healer.HealCooldownRemaining : 0f, healerOn ? healer.HealCooldown : 1.5f, false, holyL);
        DrawSlot(Slot(x0, y, size, gap, 2), KeybindManager.Label(KeybindManager.Action.HealStun), "Stun",
                 new Color(1f, 0.75f, 0.3f),
                 healerOn ? healer.StunCooldownRemaining : 0f, healerOn ? healer.StunCooldown : 30f, false, holyL);
        DrawSlot(Slot(x0, y, size, gap, 3), KeybindManager.Label(KeybindManager.Action.HealRenew), "Renew",
                 new Color(0.45f, 1f, 0.65f),
                 healerOn ? healer.RenewCooldownRemaining : 0f, healerOn ? healer.RenewCooldown : 8f, false, holyL);
        DrawSlot(Slot(x0, y, size, gap, 4), KeybindManager.Label(KeybindManager.Action.HealCleanse), "Cleanse",
                 new Color(0.75f, 0.9f, 1f),
                 healerOn ? healer.CleanseCooldownRemaining : 0f, healerOn ? healer.CleanseCooldown : 20f, false, holyL);
        bool healerTrinketPulse = false;
        var ccHealer = GetComponent<CrowdControl>();
        if (healerOn && ccHealer != null && ccHealer.IsHardCCd && healer.TrinketReady)
            healerTrinketPulse = true;
        DrawSlot(Slot(x0, y, size, gap, 5), KeybindManager.Label(KeybindManager.Action.HealTrinket), "Trinket",
                 new Color(0.95f, 0.85f, 0.35f),
                 healerOn ? healer.TrinketCooldownRemaining : 0f, healerOn ? healer.TrinketCooldown : 120f, healerTrinketPulse, 0f);

        if (healerOn && healer.OnGcd)
            DrawGcdBar(x0, y, total, healer.GcdRemaining, healer.GlobalCooldown);
    }

    /// <summary>
    /// Fires only on a left-button press inside the rect, then consumes the event so no other
    /// control reacts to it.
    /// </summary>
    static void HandleSlotClick(Rect rect, System.Action onClick) {
        var e = Event.current;
        if (e == null || onClick == null) return;
        if (e.type == EventType.MouseDown && e.button == 0 && rect.Contains(e.mousePosition)) {
            onClick();
            e.Use();
        }
    }

    /// <summary>
    /// Slot i starts (size+gap)*i to the right of the bar; e.g. index 3 with 54/8 is 186 px in.
    /// </summary>
    static Rect Slot(float x0, float y, float size, float gap, int index) {
        return new Rect(x0 + (size + gap) * index, y, size, size);
    }

    /// <summary>
    /// The strip sits 14 px above the slots and spans the full bar width. It fills as the cooldown
    /// runs out: 0.5 s left of a 1.5 s GCD fills two thirds.
    /// </summary>
    static void DrawGcdBar(float x0, float y, float total, float remaining, float totalGcd) {
        float w = total;
        float h = 6f;
        float barY = y - 14f;
        GUI.color = new Color(0f, 0f, 0f, 0.65f);
        GUI.DrawTexture(new Rect(x0, barY, w, h), GuiUtil.White);
        // The 0.01 floor avoids dividing by zero when the total GCD is 0.
        float p = 1f - Mathf.Clamp01(remaining / Mathf.Max(0.01f, totalGcd));
        GUI.color = new Color(0.95f, 0.85f, 0.35f, 0.95f);
        GUI.DrawTexture(new Rect(x0, barY, w * p, h), GuiUtil.White);
        GUI.color = Color.white;
    }

    /// <summary>
    /// Layers are drawn in order: an optional pulsing glow, a black border, the accent colour
    /// dimmed to 35%, a 4 px accent strip on top, the cooldown or lock overlay, the key text, the
    /// name below the slot, and a timer or "USE".
    /// </summary>
    static void DrawSlot(Rect rect, string key, string label, Color accent, float cdLeft, float cdTotal, bool pulse, float schoolLockLeft) {
        if (pulse) {
            // wave swings between 0.55 and 1.0, lightening the accent toward white by up to half.
            float wave = 0.55f + 0.45f * Mathf.Abs(Mathf.Sin(Time.time * 8f));
            accent = Color.Lerp(accent, Color.white, wave * 0.5f);
            GUI.color = new Color(1f, 0.9f, 0.3f, 0.55f * wave);
            GUI.DrawTexture(new Rect(rect.x - 5f, rect.y - 5f, rect.width + 10f, rect.height + 10f), GuiUtil.White);
        }
        GUI.color = new Color(0f, 0f, 0f, 0.75f);
        GUI.DrawTexture(new Rect(rect.x - 3f, rect.y - 3f, rect.width + 6f, rect.height + 6f), GuiUtil.White);
        GUI.color = new Color(accent.r * 0.35f, accent.g * 0.35f, accent.b * 0.35f, 0.95f);
        GUI.DrawTexture(rect, GuiUtil.White);
        GUI.color = accent;
        GUI.DrawTexture(new Rect(rect.x, rect.y, rect.width, 4f), GuiUtil.White);

        // A lock above 0.05 s counts as locked. A locked slot is fully covered in purple and shows
        // the lock time instead of the cooldown.
        bool gagged = schoolLockLeft > 0.05f;
        float overlayLeft = Mathf.Max(cdLeft, schoolLockLeft);
        float overlayTotal = gagged ? Mathf.Max(schoolLockLeft, 0.01f) : Mathf.Max(cdTotal, 0.01f);
        if (overlayLeft > 0.01f)
        {
            // An unlocked overlay covers the bottom part in proportion to the time left; 3 s left
            // of a 12 s cooldown shades the bottom quarter.
            float pct = gagged ? 1f : Mathf.Clamp01(overlayLeft / overlayTotal);
            GUI.color = gagged ? new Color(0.35f, 0.15f, 0.55f, 0.75f) : new Color(0f, 0f, 0f, 0.65f);
            GUI.DrawTexture(new Rect(rect.x, rect.y + rect.height * (1f - pct), rect.width, rect.height * pct), GuiUtil.White);
        }
        var styleKey = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter };
        styleKey.fontSize = key != null && key.Length > 3 ? 11 : 16;
        styleKey.fontStyle = FontStyle.Bold;
        styleKey.normal.textColor = Color.white;
        // Keys longer than three characters get a smaller font (12 instead of 17) so they fit the
        // slot.
        GuiUtil.LabelOutlined(rect, key, key != null && key.Length > 3 ? 12 : 17, TextAnchor.MiddleCenter, Color.white, Color.black);
        GuiUtil.LabelOutlined(new Rect(rect.x - 6f, rect.yMax + 1f, rect.width + 12f, 18f), label, 11, TextAnchor.UpperCenter,
                 new Color(0.95f, 0.95f, 0.98f), Color.black);

        if (gagged) {
            GuiUtil.LabelOutlined(rect, $"{schoolLockLeft:0.0}", 12, TextAnchor.LowerCenter,
                     new Color(0.95f, 0.75f, 1f), Color.black);
        } else if (cdLeft > 0.05f) {
            // Times of 60 s or more are shown as minutes rounded up (90 s reads "2m"); shorter
            // times get one decimal (4.26 reads "4.3").
            string timer = cdLeft >= 60f ? $"{Mathf.CeilToInt(cdLeft / 60f)}m" : cdLeft.ToString("0.0");
            GuiUtil.LabelOutlined(rect, timer, 13, TextAnchor.LowerCenter,
                     Color.white, Color.black);
        } else if (pulse) {
            GuiUtil.LabelOutlined(rect, "USE", 11, TextAnchor.LowerCenter,
                     new Color(1f, 0.95f, 0.4f), Color.black);
        }
    }
}
