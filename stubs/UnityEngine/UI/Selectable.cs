// Stand-in for the engine's UI controls (UnityEngine.UI Selectable, Button, Dropdown, InputField, ScrollRect): they keep their values and raise their events as the engine does; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        [SerializeField] Color m_DisabledColor;
        public Color disabledColor { get { return m_DisabledColor; } set { m_DisabledColor = value; } }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;
        [SerializeField] ColorBlock m_Colors = new ColorBlock { disabledColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 128f / 255f) };

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public ColorBlock colors { get { return m_Colors; } }

        // Like the engine when the control is added, it targets the graphic on its own object unless another was set.
        public Image image { get { return (m_TargetGraphic != null ? m_TargetGraphic : GetComponent<Graphic>()) as Image; } }

        // Press and hover only change how the control looks, and nothing is drawn.
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } }

        // A click on an active, interactable button calls its onClick listeners.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !interactable) return;
            m_OnClick.Invoke();
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            public string text { get { return m_Text; } set { m_Text = value; } }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] Text m_CaptionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; } }
        public List<OptionData> options { get { return m_Options; } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } }

        // As in the engine: a new value within the options is kept, shown in the caption and reported to the listeners.
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                if (m_CaptionText != null) m_CaptionText.text = m_Options[m_Value].text;
                m_OnValueChanged.Invoke(m_Value);
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] Text m_TextComponent;
        [SerializeField] string m_Text = "";
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        int m_CaretPosition;

        public Text textComponent { get { return m_TextComponent; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } }
        public int caretPosition { get { return m_CaretPosition; } set { m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); } }

        // The text is kept and shown in the text component.
        public string text
        {
            get { return m_Text; }
            set
            {
                m_Text = value ?? "";
                if (m_TextComponent != null) m_TextComponent.text = m_Text;
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] float m_VerticalNormalizedPosition;
        public float verticalNormalizedPosition { get { return m_VerticalNormalizedPosition; } set { m_VerticalNormalizedPosition = value; } }
    }
}
