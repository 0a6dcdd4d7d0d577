// Stand-in for UnityEngine.EventSystems: EventSystem, input modules, event data, raycast results and the handler interfaces.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IDropHandler
    {
        void OnDrop(PointerEventData eventData);
    }

    /// <summary>The scene's event system: selection and pointer queries (events come from EventSystemHost).</summary>
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject => EventSystemHost.Selected;

        public void SetSelectedGameObject(GameObject selected) => EventSystemHost.SetSelected(selected);

        /// <summary>True when the mouse is over a raycast-target Graphic of an active Canvas.</summary>
        public bool IsPointerOverGameObject() => EventSystemHost.PointerOverUi();

        /// <summary>Every raycast-target Graphic under eventData.position, top-most first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (GameObject go in EventSystemHost.RaycastAll(eventData.position))
                raycastResults.Add(new RaycastResult { gameObject = go });
        }

        void OnEnable() => current = this;

        void OnDisable()
        {
            if (current == this)
                current = null;
        }
    }

    /// <summary>Base of the input modules (holder; EventSystemHost does their work).</summary>
    public abstract class BaseInputModule : MonoBehaviour
    {
    }

    /// <summary>Data of an event.</summary>
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    /// <summary>Data of a pointer event: where, which button, and the objects involved.</summary>
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        internal GameObject pointerClick;
        internal bool eligibleForClick;
        internal Vector2 pressOrigin;
        internal List<GameObject> hovered = new List<GameObject>();

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }

        public InputButton button { get; set; }

        public bool dragging { get; set; }

        /// <summary>The object under the pointer.</summary>
        public GameObject pointerEnter { get; set; }

        /// <summary>The object that took the press.</summary>
        public GameObject pointerPress { get; set; }

        /// <summary>The object being dragged.</summary>
        public GameObject pointerDrag { get; set; }

        /// <summary>Canvases are laid out in screen pixels here, so no camera is involved.</summary>
        public Camera pressEventCamera => null;
    }

    /// <summary>One object hit by a raycast.</summary>
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}
