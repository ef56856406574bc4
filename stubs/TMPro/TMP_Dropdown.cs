// Stand-in for TextMeshPro (TMPro) TMP_Dropdown: keeps its options and chosen index, shows the choice in its caption and raises onValueChanged; Show/Hide add and remove the "Dropdown List" child.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_text;
            [SerializeField] Sprite m_image;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_text = text;
            }

            public OptionData(string text, Sprite image)
            {
                m_text = text;
                m_image = image;
            }

            public string text
            {
                get => m_text;
                set => m_text = value;
            }

            public Sprite image
            {
                get => m_image;
                set => m_image = value;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] TMP_Text m_captionText;
        [SerializeField] int m_value;
        [SerializeField] List<OptionData> m_options = new List<OptionData>();
        [SerializeField] DropdownEvent m_onValueChanged = new DropdownEvent();

        GameObject m_list;

        public List<OptionData> options
        {
            get => m_options;
            set
            {
                m_options = value;
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged
        {
            get => m_onValueChanged;
            set => m_onValueChanged = value;
        }

        public int value
        {
            get => m_value;
            set => Set(value, true);
        }

        void Set(int input, bool sendCallback)
        {
            if (input == m_value || m_options.Count == 0)
                return;
            m_value = Mathf.Clamp(input, 0, m_options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
                m_onValueChanged.Invoke(m_value);
        }

        public void RefreshShownValue()
        {
            OptionData data = m_options.Count > 0 ? m_options[Mathf.Clamp(m_value, 0, m_options.Count - 1)] : null;
            if (m_captionText != null)
                m_captionText.text = data?.text ?? string.Empty;
        }

        public void AddOptions(List<OptionData> options)
        {
            m_options.AddRange(options);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_options.Clear();
            m_value = 0;
            RefreshShownValue();
        }

        // the open list is a child named "Dropdown List", as in TextMeshPro
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_list != null)
                return;
            m_list = new GameObject("Dropdown List", typeof(RectTransform));
            m_list.transform.SetParent(transform, false);
        }

        public void Hide()
        {
            if (m_list != null)
                Destroy(m_list);
            m_list = null;
        }

        protected override void OnDisable()
        {
            Hide();
            base.OnDisable();
        }
    }
}
