/*
 * Shows one icon that follows the pointer while an ability is being dragged. The icon is built
 * lazily on the canvas passed to Begin. Begin builds or reuses the ghost, picks the ability's icon
 * or a tinted white placeholder, shows it and places it at the pointer. Drag repositions it only
 * while it is active, and End hides it. All three share the static root, icon and canvas fields,
 * so only one ghost exists at a time.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Drag ghost: kurzorhoz tapad, ikon követi.
/// </summary>
public static class HudDragGhost
{
    private static RectTransform _root;
    private static Image _icon;
    private static Canvas _canvas;

    public static void Begin(string abilityId, Canvas canvas)
    {
        if (canvas == null || string.IsNullOrEmpty(abilityId)) return;
        Ensure(canvas);

        AbilityDefinition ability = AbilityCatalog.Get(abilityId);
        if (ability != null && ability.Icon != null)
        {
            _icon.sprite = ability.Icon;
            _icon.color = Color.white;
        }
        else
        {
            _icon.sprite = HudUi.WhiteSprite;
            _icon.color = new Color(0.7f, 0.75f, 0.9f, 0.85f);
        }

        _root.gameObject.SetActive(true);
        FollowPointer();
    }

    public static void Drag()
    {
        if (_root == null || !_root.gameObject.activeSelf) return;
        FollowPointer();
    }

    public static void End()
    {
        if (_root != null)
            _root.gameObject.SetActive(false);
    }

    private static void Ensure(Canvas canvas)
    {
        // Rebuilds only when no ghost exists or the canvas changed. The old object is destroyed
        // first, so the static fields never refer to two ghosts.
        if (_root != null && _canvas == canvas) return;
        _canvas = canvas;
        if (_root != null)
            Object.Destroy(_root.gameObject);

        GameObject go = new GameObject("DragGhost", typeof(RectTransform), typeof(CanvasGroup), typeof(Image));
        _root = go.GetComponent<RectTransform>();
        _root.SetParent(canvas.transform, false);
        _root.sizeDelta = new Vector2(44f, 44f);
        _root.anchorMin = _root.anchorMax = new Vector2(0.5f, 0.5f);
        _root.pivot = new Vector2(0.5f, 0.5f);

        CanvasGroup cg = go.GetComponent<CanvasGroup>();
        // With raycasts off on both the group and the image, the ghost never covers the drop
        // target, so pointer events still reach the slot beneath it.
        cg.blocksRaycasts = false;
        cg.interactable = false;
        cg.alpha = 0.92f;

        _icon = go.GetComponent<Image>();
        _icon.raycastTarget = false;
        _icon.preserveAspect = true;
        go.transform.SetAsLastSibling();
        _root.gameObject.SetActive(false);
    }

    private static void FollowPointer()
    {
        if (_root == null || _canvas == null) return;
        Vector2 screen = MouseScreen();
        // Overlay canvases take a null camera for the conversion and other render modes use the
        // canvas camera. If the conversion fails, the previous position is kept.
        Camera cam = _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _canvas.transform as RectTransform, screen, cam, out Vector2 local))
        {
            _root.anchoredPosition = local;
        }
        _root.SetAsLastSibling();
    }

    private static Vector2 MouseScreen()
    {
        Mouse mouse = Mouse.current;
        if (mouse != null)
            return mouse.position.ReadValue();
        // Falls back to the legacy input manager when the Input System reports no mouse.
        return Input.mousePosition;
    }
}
