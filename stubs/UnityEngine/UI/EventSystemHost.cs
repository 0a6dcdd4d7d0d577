// Stand-in for the uGUI input module's work, driven by the host: pointer events from the mouse or by name, selection, typing, and the uGUI screen listing.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Host API for uGUI. Each frame start it delivers the clicks and drags queued by name, then follows
    /// the Input System mouse: enter/exit on the top-most raycast-target Graphic under it, press, click,
    /// drag and drop with its buttons; Enter submits the focused InputField and each frame Backspace is
    /// held deletes its last character.
    /// </summary>
    public static class EventSystemHost
    {
        const float DragThreshold = 10f;

        static readonly List<Action> Queued = new List<Action>();
        static readonly PointerEventData MousePointer = new PointerEventData(null);
        static bool _mouseDown;
        static GameObject _selected;
        static InputField _focused;

        /// <summary>Queues a press, release and click on the active uGUI object named objectName ("Parent/Name" also works).</summary>
        public static bool Click(string objectName, int button = 0)
        {
            GameObject go = FindActive(objectName);
            if (go == null)
                return false;
            Queued.Add(() => ClickNow(go, (PointerEventData.InputButton)button));
            return true;
        }

        /// <summary>
        /// Queues a drag of fromName that is dropped on toName, or at the screen point "X,Y" (on what lies
        /// there, if anything).
        /// </summary>
        public static bool Drag(string fromName, string toName)
        {
            GameObject from = FindActive(fromName);
            string[] xy = toName.Split(',');
            if (from != null && xy.Length == 2 &&
                float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x) &&
                float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
            {
                Queued.Add(() => DragNow(from, null, new Vector2(x, y)));
                return true;
            }
            GameObject to = FindActive(toName);
            if (from == null || to == null)
                return false;
            Queued.Add(() => DragNow(from, to, Vector2.zero));
            return true;
        }

        /// <summary>Appends text to the focused InputField (onValueChanged fires).</summary>
        public static bool TypeText(string text)
        {
            InputField field = FocusedField();
            if (field == null)
                return false;
            field.text += text;
            return true;
        }

        /// <summary>Enter on the focused InputField: onSubmit, then onEndEdit as it loses focus.</summary>
        public static bool Submit()
        {
            InputField field = FocusedField();
            if (field == null)
                return false;
            field.Submit();
            return true;
        }

        /// <summary>
        /// One line per active uGUI Button, InputField, non-empty Text (outside those) and Image showing a named
        /// sprite, top canvas first.
        /// </summary>
        public static IEnumerable<string> DescribeActiveUi()
        {
            var lines = new List<string>();
            foreach (Transform t in ActiveUiObjects())
            {
                GameObject go = t.gameObject;
                var field = go.GetComponent<InputField>();
                var button = go.GetComponent<Button>();
                var text = go.GetComponent<Text>();
                if (field != null && field.isActiveAndEnabled)
                {
                    lines.Add($"InputField {PathOf(t)} \"{Escape(field.text)}\"" + (field.isFocused ? " (focused)" : ""));
                }
                else if (button != null && button.isActiveAndEnabled)
                {
                    Text label = go.GetComponentInChildren<Text>();
                    lines.Add($"Button {PathOf(t)} \"{Escape(label != null ? label.text : "")}\"" +
                              (button.Interactable() ? "" : " (disabled)"));
                }
                else if (text != null && text.isActiveAndEnabled && text.text.Length > 0 &&
                         go.GetComponentInParent<Button>() == null && go.GetComponentInParent<InputField>() == null)
                {
                    lines.Add($"Text {PathOf(t)} \"{Escape(text.text)}\"");
                }
                else if (go.GetComponent<Image>() is Image image && image.isActiveAndEnabled && image.sprite != null &&
                         !string.IsNullOrEmpty(image.sprite.name))
                {
                    lines.Add($"Image {PathOf(t)} \"{Escape(image.sprite.name)}\"");
                }
            }
            return lines;
        }

        /// <summary>Called by the engine at each frame start, after the Input System has taken this frame's input.</summary>
        internal static void BeginFrame()
        {
            Action[] queued = Queued.ToArray();
            Queued.Clear();
            foreach (Action a in queued)
                a();
            FollowMouse();
            Keyboard kb = Keyboard.current;
            if (kb != null && (kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame))
                Submit();
            if (kb != null && kb[Key.Backspace].isPressed && FocusedField() is InputField field && field.text.Length > 0)
                field.text = field.text.Substring(0, field.text.Length - 1);
        }

        // ---- selection and focus ----

        internal static GameObject Selected => _selected;

        internal static void SetSelected(GameObject go)
        {
            if (go == _selected)
                return;
            GameObject old = _selected;
            _selected = go;
            if (old != null && old.GetComponent<Selectable>() is Selectable was)
                was.OnDeselected();
            if (go != null && go.GetComponent<Selectable>() is Selectable now)
                now.OnSelected();
        }

        internal static void Focus(InputField field)
        {
            InputField old = _focused;
            _focused = field;
            if (old != null && old != field)
                old.DeactivateInputField();
        }

        internal static void Unfocus(InputField field)
        {
            if (_focused == field)
                _focused = null;
        }

        static InputField FocusedField() =>
            _focused != null && _focused.isFocused && _focused.isActiveAndEnabled ? _focused : null;

        // ---- raycasts ----

        internal static bool PointerOverUi()
        {
            Mouse mouse = Mouse.current;
            return mouse != null && RaycastAll(mouse.position.ReadValue()).Count > 0;
        }

        /// <summary>
        /// Every raycast-target Graphic of an active Canvas whose screen rect holds the point, top-most first:
        /// higher canvas sorting order first, then later in drawing (hierarchy) order first.
        /// </summary>
        internal static List<GameObject> RaycastAll(Vector2 screen)
        {
            var hits = new List<(GameObject go, int order, List<int> path)>();
            foreach (Graphic g in Object.FindObjectsByType<Graphic>(FindObjectsSortMode.None))
            {
                if (!g.raycastTarget || !g.isActiveAndEnabled || !(g.transform is RectTransform rt))
                    continue;
                Canvas canvas = g.canvas;
                if (canvas == null || !canvas.isActiveAndEnabled || !CanvasGroup.Allows(rt, true))
                    continue;
                if (!rt.ScreenRect().Contains(screen))
                    continue;
                hits.Add((g.gameObject, Canvas.SortingOrderOf(rt), DrawPath(rt)));
            }
            hits.Sort((a, b) => a.order != b.order ? b.order.CompareTo(a.order) : ComparePaths(b.path, a.path));
            var result = new List<GameObject>();
            foreach (var h in hits)
                result.Add(h.go);
            return result;
        }

        static List<int> DrawPath(Transform t)
        {
            var path = new List<int>();
            for (; t != null; t = t.parent)
                path.Insert(0, t.GetSiblingIndex());
            return path;
        }

        static int ComparePaths(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++)
                if (a[i] != b[i])
                    return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }

        // ---- pointer sequences ----

        static void FollowMouse()
        {
            Mouse mouse = Mouse.current;
            if (mouse == null)
                return;
            PointerEventData data = MousePointer;
            Vector2 pos = mouse.position.ReadValue();
            data.delta = pos - data.position;
            data.position = pos;
            List<GameObject> hits = RaycastAll(pos);
            GameObject over = hits.Count > 0 ? hits[0] : null;
            if (over != data.pointerEnter || data.hovered.Exists(h => h == null))
                Hover(data, over);
            if (!_mouseDown && (mouse.leftButton.wasPressedThisFrame || mouse.rightButton.wasPressedThisFrame))
            {
                data.button = mouse.leftButton.wasPressedThisFrame
                    ? PointerEventData.InputButton.Left
                    : PointerEventData.InputButton.Right;
                Press(data, over);
                _mouseDown = true;
            }
            if (!_mouseDown)
                return;
            var held = data.button == PointerEventData.InputButton.Left ? mouse.leftButton : mouse.rightButton;
            if (held.wasReleasedThisFrame)
            {
                Release(data, over);
                _mouseDown = false;
                return;
            }
            if (data.pointerDrag == null)
                return;
            if (!data.dragging && (data.position - data.pressOrigin).sqrMagnitude >= DragThreshold * DragThreshold)
                BeginDrag(data);
            if (data.dragging && data.delta.sqrMagnitude > 0f)
                Execute<IDragHandler>(data.pointerDrag, h => h.OnDrag(data));
        }

        static void ClickNow(GameObject go, PointerEventData.InputButton button)
        {
            if (go == null || !go.activeInHierarchy)
                return;
            var data = new PointerEventData(EventSystem.current)
            {
                button = button,
                position = CentreOf(go),
                pointerEnter = go
            };
            Press(data, go);
            Release(data, go);
        }

        /// <summary>Drags from onto to, or (to null) to the point, dropping on the top object there.</summary>
        static void DragNow(GameObject from, GameObject to, Vector2 point)
        {
            if (from == null || !from.activeInHierarchy || (to != null && !to.activeInHierarchy))
                return;
            var data = new PointerEventData(EventSystem.current)
            {
                button = PointerEventData.InputButton.Left,
                position = CentreOf(from),
                pointerEnter = from
            };
            Press(data, from);
            if (data.pointerDrag != null)
                BeginDrag(data);
            Vector2 target = to != null ? CentreOf(to) : point;
            if (to == null)
            {
                List<GameObject> hits = RaycastAll(point);
                to = hits.Count > 0 ? hits[0] : null;
            }
            data.delta = target - data.position;
            data.position = target;
            data.pointerEnter = to;
            if (data.dragging)
                Execute<IDragHandler>(data.pointerDrag, h => h.OnDrag(data));
            Release(data, to);
        }

        /// <summary>
        /// A press on over: a selection elsewhere is dropped, pointer-down bubbles to the nearest handler
        /// (which takes the press, else the nearest click handler does), and the drag handler is noted.
        /// </summary>
        static void Press(PointerEventData data, GameObject over)
        {
            data.pressOrigin = data.position;
            data.eligibleForClick = true;
            data.dragging = false;
            GameObject selectable = GetHandler<Selectable>(over);
            if (selectable != _selected)
                SetSelected(null);
            GameObject pressed = GetHandler<IPointerDownHandler>(over);
            Execute<IPointerDownHandler>(pressed, h => h.OnPointerDown(data));
            GameObject click = GetHandler<IPointerClickHandler>(over);
            if (pressed == null)
                pressed = click;
            data.pointerPress = pressed;
            data.pointerClick = click;
            data.pointerDrag = GetHandler<IDragHandler>(over);
        }

        /// <summary>Begin drag on the drag handler; a different press object gets its pointer-up and no click.</summary>
        static void BeginDrag(PointerEventData data)
        {
            Execute<IBeginDragHandler>(data.pointerDrag, h => h.OnBeginDrag(data));
            data.dragging = true;
            if (data.pointerPress != data.pointerDrag)
            {
                Execute<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
                data.eligibleForClick = false;
                data.pointerPress = null;
            }
        }

        /// <summary>Pointer-up, click when released over the pressed click handler, drop (bubbling) and end drag.</summary>
        static void Release(PointerEventData data, GameObject over)
        {
            Execute<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
            GameObject click = GetHandler<IPointerClickHandler>(over);
            if (click != null && data.pointerClick == click && data.eligibleForClick)
                Execute<IPointerClickHandler>(click, h => h.OnPointerClick(data));
            bool dragged = data.pointerDrag != null && data.dragging;
            if (dragged)
                Execute<IDropHandler>(GetHandler<IDropHandler>(over), h => h.OnDrop(data));
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.pointerClick = null;
            if (dragged)
                Execute<IEndDragHandler>(data.pointerDrag, h => h.OnEndDrag(data));
            data.dragging = false;
            data.pointerDrag = null;
        }

        /// <summary>Exit to the hovered objects no longer under the pointer, enter to the new ones (over and its parents).</summary>
        static void Hover(PointerEventData data, GameObject over)
        {
            var chain = new List<GameObject>();
            for (Transform t = over != null ? over.transform : null; t != null; t = t.parent)
                chain.Add(t.gameObject);
            List<GameObject> before = data.hovered;
            foreach (GameObject old in before)
                if (old != null && !chain.Contains(old))
                    Execute<IPointerExitHandler>(old, h => h.OnPointerExit(data));
            data.pointerEnter = over;
            data.hovered = chain;
            foreach (GameObject go in chain)
                if (!before.Contains(go))
                    Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
        }

        // ---- handlers ----

        /// <summary>The nearest object at or above go with an enabled component of type T.</summary>
        static GameObject GetHandler<T>(GameObject go)
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0)
                    return t.gameObject;
            return null;
        }

        static List<T> Handlers<T>(GameObject go)
        {
            var list = new List<T>();
            foreach (T h in go.GetComponents<T>())
                if (!(h is Behaviour b) || b.isActiveAndEnabled)
                    list.Add(h);
            return list;
        }

        /// <summary>Calls the handlers of go; an exception is logged, as the event system does.</summary>
        static void Execute<T>(GameObject go, Action<T> call)
        {
            if (go == null)
                return;
            foreach (T h in Handlers<T>(go))
            {
                try
                {
                    call(h);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // ---- lookup ----

        /// <summary>Active objects under the active root canvases, depth first, highest sorting order first.</summary>
        static List<Transform> ActiveUiObjects()
        {
            var roots = new List<Canvas>();
            foreach (Canvas c in Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None))
                if (c.isRootCanvas)
                    roots.Add(c);
            roots.Sort((a, b) => b.sortingOrder.CompareTo(a.sortingOrder));
            var list = new List<Transform>();
            foreach (Canvas c in roots)
                Walk(c.transform, list);
            return list;
        }

        static void Walk(Transform t, List<Transform> list)
        {
            if (!t.gameObject.activeSelf)
                return;
            list.Add(t);
            for (int i = 0; i < t.childCount; i++)
                Walk(t.GetChild(i), list);
        }

        /// <summary>The first active uGUI object with that name, or whose trailing path matches "Parent/Name".</summary>
        static GameObject FindActive(string name)
        {
            string[] parts = name.Split('/');
            foreach (Transform t in ActiveUiObjects())
            {
                Transform p = t;
                int i = parts.Length - 1;
                for (; i >= 0 && p != null && p.gameObject.name == parts[i]; i--)
                    p = p.parent;
                if (i < 0)
                    return t.gameObject;
            }
            return null;
        }

        static Vector2 CentreOf(GameObject go)
        {
            if (!(go.transform is RectTransform rt))
                return Vector2.zero;
            Rect r = rt.ScreenRect();
            return new Vector2(r.x + r.width * 0.5f, r.y + r.height * 0.5f);
        }

        static string PathOf(Transform t) => t.parent != null ? t.parent.gameObject.name + "/" + t.gameObject.name : t.gameObject.name;

        static string Escape(string s) => s.Replace("\n", "\\n").Replace("\"", "\\\"");
    }
}
