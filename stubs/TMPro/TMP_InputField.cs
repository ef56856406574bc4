// Stand-in for TextMeshPro (TMPro) TMP_InputField: keeps its text (the content type and the character limit are applied when it is set), focus and caret, and raises its events as typing and leaving the field would; nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] string m_text = string.Empty;
        [SerializeField] ContentType m_contentType = ContentType.Standard;
        [SerializeField] int m_characterLimit;
        [SerializeField] TMP_Text m_textComponent;
        [SerializeField] OnChangeEvent m_onValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_onEndEdit = new SubmitEvent();

        bool m_focused;
        int m_caretPosition;

        public string text
        {
            get => m_text;
            set => SetText(value, true);
        }

        public ContentType contentType
        {
            get => m_contentType;
            set => m_contentType = value;
        }

        public int characterLimit
        {
            get => m_characterLimit;
            set => m_characterLimit = Math.Max(0, value);
        }

        public TMP_Text textComponent
        {
            get => m_textComponent;
            set => m_textComponent = value;
        }

        public OnChangeEvent onValueChanged
        {
            get => m_onValueChanged;
            set => m_onValueChanged = value;
        }

        public SubmitEvent onEndEdit
        {
            get => m_onEndEdit;
            set => m_onEndEdit = value;
        }

        public bool isFocused => m_focused;

        void SetText(string input, bool sendCallback)
        {
            string newText = InputValidation.Apply(input, (InputField.ContentType)m_contentType, m_characterLimit);
            if (m_text == newText)
                return;
            m_text = newText;
            m_caretPosition = Mathf.Min(m_caretPosition, m_text.Length);
            if (m_textComponent != null)
                m_textComponent.text = m_contentType == ContentType.Password || m_contentType == ContentType.Pin ? new string('*', newText.Length) : newText;
            if (sendCallback)
                m_onValueChanged.Invoke(m_text);
        }

        public void MoveTextEnd(bool shift)
        {
            m_caretPosition = m_text.Length;
        }

        public void ActivateInputField()
        {
            if (!isActiveAndEnabled || !IsInteractable())
                return;
            m_focused = true;
        }

        // leaving the field ends the edit
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_focused)
                return;
            m_focused = false;
            m_onEndEdit.Invoke(m_text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }
}
