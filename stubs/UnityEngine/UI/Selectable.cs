// Stand-in for uGUI's Selectable, Button and InputField (selection, clicks, focus and typed text).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A uGUI control that can be selected; a left press selects it.</summary>
    public class Selectable : MonoBehaviour, IPointerDownHandler
    {
        public bool interactable { get; set; } = true;

        public Graphic targetGraphic { get; set; }

        public virtual void Select() => EventSystemHost.SetSelected(gameObject);

        /// <summary>Interactable itself and in every enclosing CanvasGroup.</summary>
        internal bool Interactable() => interactable && CanvasGroup.Allows(transform, false);

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) => PointerDown(eventData);

        internal virtual void PointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && Interactable())
                EventSystemHost.SetSelected(gameObject);
        }

        internal virtual void OnSelected()
        {
        }

        internal virtual void OnDeselected()
        {
        }
    }

    /// <summary>A push button: a left click invokes onClick while interactable.</summary>
    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && Interactable())
                onClick.Invoke();
        }
    }

    /// <summary>A one-line text field: focused by a press or ActivateInputField, fed by the host's typing.</summary>
    public class InputField : Selectable
    {
        string _text = "";

        public int characterLimit { get; set; }

        public Text textComponent { get; set; }

        public Graphic placeholder { get; set; }

        public UnityEvent<string> onValueChanged { get; set; } = new UnityEvent<string>();

        public UnityEvent<string> onEndEdit { get; set; } = new UnityEvent<string>();

        public UnityEvent<string> onSubmit { get; set; } = new UnityEvent<string>();

        public bool isFocused { get; private set; }

        /// <summary>The text; a change is cut to characterLimit, shown in textComponent and sent to onValueChanged.</summary>
        public string text
        {
            get => _text;
            set
            {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit)
                    v = v.Substring(0, characterLimit);
                if (v == _text)
                    return;
                _text = v;
                if (textComponent != null)
                    textComponent.text = v;
                if (placeholder != null)
                    placeholder.enabled = v.Length == 0;
                onValueChanged.Invoke(v);
            }
        }

        public void ActivateInputField()
        {
            if (isFocused || !isActiveAndEnabled || !Interactable())
                return;
            isFocused = true;
            EventSystemHost.Focus(this);
        }

        /// <summary>Drops the focus and sends onEndEdit.</summary>
        public void DeactivateInputField()
        {
            if (!isFocused)
                return;
            isFocused = false;
            EventSystemHost.Unfocus(this);
            onEndEdit.Invoke(_text);
        }

        /// <summary>Enter: onSubmit with the text, then the field is deactivated.</summary>
        internal void Submit()
        {
            onSubmit.Invoke(_text);
            DeactivateInputField();
        }

        internal override void PointerDown(PointerEventData eventData)
        {
            base.PointerDown(eventData);
            if (eventData.button == PointerEventData.InputButton.Left)
                ActivateInputField();
        }

        internal override void OnSelected() => ActivateInputField();

        internal override void OnDeselected() => DeactivateInputField();

        void OnDisable() => DeactivateInputField();
    }
}
