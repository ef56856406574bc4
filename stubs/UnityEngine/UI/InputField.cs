// Stand-in for Unity UI (UnityEngine.UI) InputField: keeps its text (the content type and the character limit are applied when it is set), focus and events as typing and leaving the field would raise them; nothing is drawn.
using System;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable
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
        [SerializeField] OnChangeEvent m_onValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_onEndEdit = new SubmitEvent();

        bool m_focused;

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
            string newText = InputValidation.Apply(input, m_contentType, m_characterLimit);
            if (m_text == newText)
                return;
            m_text = newText;
            if (sendCallback)
                m_onValueChanged.Invoke(m_text);
        }

        public void ActivateInputField()
        {
            if (!isActiveAndEnabled || !IsInteractable())
                return;
            m_focused = true;
        }

        // leaving the field ends the edit
        public void DeactivateInputField()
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

    // the characters a content type lets through, and the character limit
    internal static class InputValidation
    {
        internal static string Apply(string input, InputField.ContentType contentType, int characterLimit)
        {
            input = input ?? string.Empty;
            var result = new StringBuilder(input.Length);
            foreach (char c in input)
            {
                if (characterLimit > 0 && result.Length >= characterLimit)
                    break;
                if (Accepts(contentType, result, c))
                    result.Append(c);
            }
            return result.ToString();
        }

        static bool Accepts(InputField.ContentType contentType, StringBuilder sofar, char c)
        {
            switch (contentType)
            {
                case InputField.ContentType.IntegerNumber:
                    return char.IsDigit(c) || (c == '-' && sofar.Length == 0);
                case InputField.ContentType.Pin:
                    return char.IsDigit(c);
                case InputField.ContentType.DecimalNumber:
                    return char.IsDigit(c) || (c == '-' && sofar.Length == 0) || ((c == '.' || c == ',') && sofar.ToString().IndexOfAny(new[] { '.', ',' }) < 0);
                case InputField.ContentType.Alphanumeric:
                    return char.IsLetterOrDigit(c);
                case InputField.ContentType.Name:
                    return char.IsLetter(c) || c == ' ' || c == '\'' || c == '-';
                case InputField.ContentType.EmailAddress:
                    return char.IsLetterOrDigit(c) || "!#$%&'*+-/=?^_`{|}~.@".IndexOf(c) >= 0;
                case InputField.ContentType.Standard:
                case InputField.ContentType.Autocorrected:
                case InputField.ContentType.Password:
                case InputField.ContentType.Custom:
                default:
                    return true;
            }
        }
    }
}
