/*
 * Makes a HUD panel movable in edit mode. Init links it to the controller, adds a highlight child
 * and makes sure the panel itself receives pointer events. Each LateUpdate recolours the highlight
 * from edit mode and the panel's lock flag, and syncs the active state with the controller's
 * visibility rule. Pointer-down selects the panel. A drag records the grab offset and moves the
 * panel in canvas-local space, then snaps it to a 4-unit grid and passes the result to
 * CommitPanelTransform.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A HUD panel szerkesztési módban: húzható, kiemelhető, kattintással kijelölhető.
/// </summary>
public class HudMover : MonoBehaviour,
    IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler
{
    public string PanelId;

    private HudController _hud;
    private Image _highlight;
    private RectTransform _rt;
    private Canvas _canvas;
    private RectTransform _canvasRt;
    private bool _dragging;
    private Vector2 _grabOffset;

    public void Init(HudController hud, string panelId)
    {
        _hud = hud;
        PanelId = panelId;
        _rt = GetComponent<RectTransform>();
        _canvas = GetComponentInParent<Canvas>();
        _canvasRt = _canvas != null ? _canvas.transform as RectTransform : null;

        _highlight = HudUi.Image(_rt, "EditHighlight", Color.clear, false);
        // First sibling, so the highlight draws behind the panel's other children.
        _highlight.transform.SetAsFirstSibling();

        // legyen picking-célpont a panelen is (üres modul nélkül is), de nyomógombok/ikonok felülírják
        Image bg = GetComponent<Image>();
        if (bg == null)
        {
            bg = gameObject.AddComponent<Image>();
            bg.sprite = HudUi.WhiteSprite;
            bg.color = new Color(1f, 1f, 1f, 0.01f);
        }
        bg.raycastTarget = true;
    }

    private void LateUpdate()
    {
        if (_highlight == null || _hud == null) return;

        bool edit = _hud.EditMode;
        HudPanelState st = HudProfile.GetPanel(PanelId);
        bool hl = edit && !st.locked;

        _highlight.color = hl
            ? HudTheme.Current.editHighlight
            : UnityEngine.Color.clear;

        bool visible = _hud.ShouldShowPanel(PanelId);
        // Once deactivated, this object no longer runs LateUpdate, so reactivation has to come
        // from outside, for example ApplyState.
        if (gameObject.activeSelf != visible) gameObject.SetActive(visible);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_hud == null || !_hud.EditMode) return;
        if (HudProfile.GetPanel(PanelId).locked) return;
        _hud.NotifyPanelSelected(PanelId);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        _dragging = false;
        if (_hud == null || !_hud.EditMode) return;
        if (HudProfile.GetPanel(PanelId).locked) return;
        _dragging = true;
        _hud.NotifyPanelSelected(PanelId);

        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_canvasRt, eventData.position,
                eventData.pressEventCamera, out Vector2 local))
        {
            _grabOffset = _rt.anchoredPosition - local;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!_dragging || _hud == null || !_hud.EditMode) return;
        if (HudProfile.GetPanel(PanelId).locked) return;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_canvasRt, eventData.position,
                eventData.pressEventCamera, out Vector2 local))
        {
            _rt.anchoredPosition = local + _grabOffset;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!_dragging) return;
        _dragging = false;
        if (_hud == null || !_hud.EditMode) return;

        Vector2 v = _rt.anchoredPosition;
        // Rounds to the nearest multiple of 4. For example, 101.9 becomes 100 and 102.1 becomes
        // 104.
        v.x = Mathf.Round(v.x / 4f) * 4f;
        v.y = Mathf.Round(v.y / 4f) * 4f;
        _rt.anchoredPosition = v;
        _hud.CommitPanelTransform(PanelId, _rt);
    }

    public void ApplyState(HudPanelState state)
    {
        if (_rt == null) _rt = GetComponent<RectTransform>();
        Vector2 anchor = new Vector2(state.anchorX, state.anchorY);
        _rt.anchorMin = anchor;
        _rt.anchorMax = anchor;
        // The pivot equals the anchor, so the saved position is measured from the same point on
        // both panel and screen. For example, anchor (1,0) places the panel's bottom-right corner
        // relative to the screen's bottom-right.
        _rt.pivot = anchor;
        _rt.anchoredPosition = new Vector2(state.posX, state.posY);
        // A saved scale below 0.4, including zero, is raised to 0.4.
        _rt.localScale = Vector3.one * Mathf.Max(0.4f, state.scale);
        bool visible = _hud != null && _hud.ShouldShowPanel(PanelId);
        gameObject.SetActive(visible);
    }
}
