/*
 * One action-bar button. It shows an ability from AbilityCatalog, its cooldown and global-cooldown
 * sweeps, and usability tints taken from CombatAbilityBridge. A left click outside edit mode
 * activates the slot. A right click in edit mode starts key binding, and hovering shows a spell
 * tooltip. Abilities move by drag. The three static Drag fields carry the dragged ability and its
 * source slot from OnBeginDrag on one slot to OnDrop on another, and OnDrop and OnEndDrag both
 * reset them. Assignments from drags go through HudController.SetSlotAbility rather than being
 * written here.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HudActionSlot : MonoBehaviour, IPointerClickHandler, IDropHandler,
                              IBeginDragHandler, IDragHandler, IEndDragHandler,
                              IPointerEnterHandler, IPointerExitHandler
{
    public string BarId;
    public int Index;
    public string AbilityId;

    Image    _icon;
    Image    _cd;
    Image    _gcd;
    Image    _tint;
    Text     _key;
    Text     _cdText;
    HudController _hud;
    /// <summary>
    /// Set when a drag starts on an empty slot, so that OnEndDrag does nothing for it.
    /// </summary>
    bool     _draggingEmpty;

    /// <summary>
    /// Static, so it is shared by every slot. OnDrop also accepts a DragAbilityId set with
    /// DragFromSlot false, and assigns it without swapping.
    /// </summary>
    public static string DragAbilityId;
    public static bool   DragFromSlot;
    public static HudActionSlot DragSource;

    public void Build(HudController hud, string barId, int index)
    {
        _hud = hud;
        BarId = barId;
        Index = index;
        HudTheme t = HudTheme.Current;

        float sz = t.slotSize;
        RectTransform rt = GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(sz, sz);

        // Children are added in draw order, and later siblings render on top: tint over icon,
        // cooldown over global cooldown, text above all.
        Image bg = HudUi.Image(rt, "Bg", t.slotBg);
        _icon = HudUi.Image(rt, "Icon", Color.white);
        _icon.preserveAspect = true;
        _tint = HudUi.Image(rt, "Tint", Color.clear);
        _gcd  = HudUi.Image(rt, "Gcd", t.gcdOverlay);
        _gcd.type = Image.Type.Filled;
        _gcd.fillMethod = Image.FillMethod.Radial360;
        _gcd.fillOrigin = (int)Image.Origin360.Top;
        // Counter-clockwise from the top, shrinking as fillAmount falls toward 0.
        _gcd.fillClockwise = false;
        _gcd.fillAmount = 0f;
        _cd = HudUi.Image(rt, "Cd", t.cdOverlay);
        _cd.type = Image.Type.Filled;
        _cd.fillMethod = Image.FillMethod.Radial360;
        _cd.fillOrigin = (int)Image.Origin360.Top;
        _cd.fillClockwise = false;
        _cd.fillAmount = 0f;
        _cdText = HudUi.Text(rt, "CdText", "", 12, t.textPrimary, TextAnchor.MiddleCenter, false);
        _cdText.raycastTarget = false;
        _key = HudUi.Text(rt, "Key", "", 10, t.textMuted, TextAnchor.LowerRight, false);
        _key.raycastTarget = false;
        RectTransform kr = _key.GetComponent<RectTransform>();
        kr.offsetMin = new Vector2(2f, 1f);
        kr.offsetMax = new Vector2(-2f, -1f);

        // A nearly invisible image on the root receives raycasts, so pointer and drop events fire
        // over the whole slot, even when it is empty.
        Image hit = GetComponent<Image>();
        if (hit == null)
        {
            hit = gameObject.AddComponent<Image>();
            hit.sprite = HudUi.WhiteSprite;
            hit.color  = new Color(1f, 1f, 1f, 0.01f);
        }
        hit.raycastTarget = true;
    }

    public void SetAbility(string id)
    {
        AbilityId = id;
        AbilityDefinition def = AbilityCatalog.Get(id);
        // A missing definition or icon shows a plain white sprite tinted with the theme's empty
        // colour.
        if (def != null && def.Icon != null)
        {
            _icon.sprite = def.Icon;
            _icon.color  = Color.white;
        }
        else
        {
            _icon.sprite = HudUi.WhiteSprite;
            _icon.color  = HudTheme.Current.slotEmpty;
        }
        Image bg = transform.Find("Bg")?.GetComponent<Image>();
        if (bg != null) bg.color = string.IsNullOrEmpty(AbilityId)
            ? HudTheme.Current.slotEmpty
            : HudTheme.Current.slotBg;
    }

    public void SetKeyLabel(string label)
    {
        if (_key != null) _key.text = label ?? "";
    }

    public void RefreshVisual(CombatAbilityBridge bridge)
    {
        // With no ability or no bridge, all overlays, text and tint are cleared, and only the icon
        // colour is kept in step with the catalog.
        if (string.IsNullOrEmpty(AbilityId) || bridge == null)
        {
            _cd.fillAmount = 0f;
            _gcd.fillAmount = 0f;
            _cdText.text = "";
            _tint.color = Color.clear;
            if (_icon != null) _icon.color = AbilityCatalog.Get(AbilityId)?.Icon != null ? Color.white : HudTheme.Current.slotEmpty;
            return;
        }

        CombatAbilityBridge.SlotVisual v = bridge.GetVisual(AbilityId);

        // Example: 3 s remaining of a 12 s cooldown gives a 0.25 sweep and the text "3". Durations
        // of 0.01 or less give no sweep, and under 0.5 s remaining no number is shown.
        float frac = v.cdDuration > 0.01f ? Mathf.Clamp01(v.cdRemaining / v.cdDuration) : 0f;
        _cd.fillAmount = frac;
        _cdText.text = v.cdRemaining > 0.5f ? v.cdRemaining.ToString("0") : "";

        _gcd.fillAmount = v.onGcd ? Mathf.Clamp01(v.gcdRemaining / v.gcdDuration) : 0f;

        AbilityDefinition def = AbilityCatalog.Get(AbilityId);
        Color full = def != null && def.Icon != null ? Color.white : HudTheme.Current.slotEmpty;
        // Checked in priority order: school lock gives a purple tint, then out of mana, cooldown
        // or unusable darken the slot, and only otherwise is the tint cleared. Multiplying a Color
        // scales alpha too, so white*0.45 is (0.45, 0.45, 0.45, 0.45).
        if (v.schoolLocked)
        {
            _tint.color = new Color(0.45f, 0.25f, 0.65f, 0.55f);
            _icon.color = full * 0.45f;
        }
        else if (v.oom || v.cdRemaining > 0.05f || !v.usable)
        {
            _tint.color = v.oom ? HudTheme.Current.oomTint : new Color(0f, 0f, 0f, 0.55f);
            _icon.color = full * 0.4f;
        }
        else
        {
            _tint.color = Color.clear;
            _icon.color = full;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // In edit mode left clicks do nothing, and a right click starts listening for a bind on
        // "slot:<barId>:<Index>".
        if (_hud != null && _hud.EditMode)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                _hud.BeginListenBind($"slot:{BarId}:{Index}");
            }
            return;
        }

        if (eventData.button != PointerEventData.InputButton.Left) return;
        if (string.IsNullOrEmpty(AbilityId)) return;
        _hud?.ActivateSlot(BarId, Index);
    }

    public void OnDrop(PointerEventData eventData)
    {
        HudDragGhost.End();
        if (string.IsNullOrEmpty(DragAbilityId) && !DragFromSlot) return;
        // Swap: the source slot gets this slot's ability, which may be null, and this slot gets
        // the source's. The source id is read before either call, so the swap uses its value as it
        // was.
        if (DragFromSlot && DragSource != null && DragSource != this)
        {
            string otherId = DragSource.AbilityId;
            _hud?.SetSlotAbility(DragSource.BarId, DragSource.Index, AbilityId);
            _hud?.SetSlotAbility(BarId, Index, otherId);
        }
        else if (!string.IsNullOrEmpty(DragAbilityId))
        {
            _hud?.SetSlotAbility(BarId, Index, DragAbilityId);
        }
        DragAbilityId = null;
        DragFromSlot = false;
        DragSource = null;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // In edit mode no drag state is set, so drops in edit mode only end the ghost.
        if (_hud != null && _hud.EditMode) return;
        if (string.IsNullOrEmpty(AbilityId))
        {
            _draggingEmpty = true;
            return;
        }
        DragAbilityId = AbilityId;
        DragFromSlot = true;
        DragSource = this;
        _draggingEmpty = false;
        HudSpellTooltip.Hide();
        Canvas c = GetComponentInParent<Canvas>();
        HudDragGhost.Begin(AbilityId, c);
    }

    public void OnDrag(PointerEventData eventData)
    {
        HudDragGhost.Drag();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        HudDragGhost.End();
        if (_draggingEmpty)
        {
            _draggingEmpty = false;
            return;
        }
        // The Unity EventSystem runs OnDrop before OnEndDrag, so after a drop on a slot the static
        // state is already cleared. Releasing over nothing clears the source slot.
        if (DragFromSlot && DragSource == this && eventData.pointerEnter == null)
        {
            _hud?.SetSlotAbility(BarId, Index, null);
        }
        DragAbilityId = null;
        DragFromSlot = false;
        DragSource = null;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (string.IsNullOrEmpty(AbilityId) || (_hud != null && _hud.EditMode)) return;
        AbilityDefinition def = AbilityCatalog.Get(AbilityId);
        if (def == null) return;
        // The bridge is taken from the HudController's GameObject, and the tooltip is still shown
        // without it.
        CombatAbilityBridge bridge = _hud != null ? _hud.GetComponent<CombatAbilityBridge>() : null;
        HudSpellTooltip.Show(def, GetComponent<RectTransform>(), GetComponentInParent<Canvas>(), bridge);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HudSpellTooltip.Hide();
    }
}
