// Stand-in for Unity UI (UnityEngine.UI) controls: Selectable, Button, Toggle, ToggleGroup, Slider and Scrollbar hold their values and raise their events as a click or an edit would; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // the tints of a control's states (nothing is tinted here: the colours are only kept)
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color32(255, 255, 255, 255),
            highlightedColor = new Color32(245, 245, 245, 255),
            pressedColor = new Color32(200, 200, 200, 255),
            selectedColor = new Color32(245, 245, 245, 255),
            disabledColor = new Color32(200, 200, 200, 128)
        };
    }

    [DisallowMultipleComponent]
    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        [SerializeField] bool m_interactable = true;
        [SerializeField] Graphic m_targetGraphic;
        [SerializeField] ColorBlock m_colors = ColorBlock.defaultColorBlock;

        public bool interactable
        {
            get => m_interactable;
            set
            {
                if (m_interactable == value)
                    return;
                m_interactable = value;
                if (!m_interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
            }
        }

        public Image image
        {
            get => m_targetGraphic as Image;
            set => m_targetGraphic = value;
        }

        public ColorBlock colors
        {
            get => m_colors;
            set => m_colors = value;
        }

        // interactable, and no CanvasGroup above forbids it
        public virtual bool IsInteractable()
        {
            if (!m_interactable)
                return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled)
                        continue;
                    if (!group.interactable)
                        return false;
                    if (group.ignoreParentGroups)
                        return true;
                }
            }
            return true;
        }

        public virtual void Select()
        {
            EventSystem system = EventSystem.current;
            if (system == null || system.alreadySelecting)
                return;
            system.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] ButtonClickedEvent m_onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_onClick;
            set => m_onClick = value;
        }

        // a left click on an active, interactable button raises onClick
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
                return;
            m_onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] bool m_isOn;
        [SerializeField] ToggleGroup m_group;
        [SerializeField] ToggleEvent m_onValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get => m_onValueChanged;
            set => m_onValueChanged = value;
        }

        public bool isOn
        {
            get => m_isOn;
            set => Set(value, true);
        }

        public ToggleGroup group
        {
            get => m_group;
            set
            {
                if (m_group != null)
                    m_group.UnregisterToggle(this);
                m_group = value;
                if (m_group != null && m_group.isActiveAndEnabled && IsActive())
                {
                    m_group.RegisterToggle(this);
                    if (m_isOn)
                        m_group.NotifyToggleOn(this);
                }
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        void Set(bool value, bool sendCallback)
        {
            if (m_isOn == value)
                return;
            m_isOn = value;
            if (m_group != null && m_group.isActiveAndEnabled && IsActive())
            {
                // a group keeps one toggle on: switching this one on switches the others off,
                // and the last one on stays on unless the group allows switching off
                if (m_isOn || (!m_group.AnyTogglesOn() && !m_group.allowSwitchOff))
                {
                    m_isOn = true;
                    m_group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback)
                m_onValueChanged.Invoke(m_isOn);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_group != null)
            {
                m_group.RegisterToggle(this);
                if (m_isOn)
                    m_group.NotifyToggleOn(this);
            }
        }

        protected override void OnDisable()
        {
            if (m_group != null)
                m_group.UnregisterToggle(this);
            base.OnDisable();
        }

        // a left click on an active, interactable toggle flips it
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
                return;
            isOn = !isOn;
        }
    }

    [DisallowMultipleComponent]
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_allowSwitchOff;

        readonly List<Toggle> m_toggles = new List<Toggle>();

        public bool allowSwitchOff
        {
            get => m_allowSwitchOff;
            set => m_allowSwitchOff = value;
        }

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_toggles.Contains(toggle))
                m_toggles.Add(toggle);
        }

        public void UnregisterToggle(Toggle toggle)
        {
            m_toggles.Remove(toggle);
        }

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (Toggle other in m_toggles.ToArray())
            {
                if (other == toggle)
                    continue;
                if (sendCallback)
                    other.isOn = false;
                else
                    other.SetIsOnWithoutNotify(false);
            }
        }

        public bool AnyTogglesOn()
        {
            return m_toggles.Exists(t => t && t.isOn);
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] float m_minValue;
        [SerializeField] float m_maxValue = 1f;
        [SerializeField] bool m_wholeNumbers;
        [SerializeField] float m_value;
        [SerializeField] SliderEvent m_onValueChanged = new SliderEvent();
        // the float property the prefab binds the value to both ways (a component and the name of its property field)
        [SerializeField] internal KeyValuePair<Object, string> m_binding;

        protected override void Awake()
        {
            base.Awake();
            if (!m_binding.Key)
                return;
            object property = m_binding.Key.GetType().GetField(m_binding.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(m_binding.Key);
            PropertyInfo propertyValue = property.GetType().GetProperty("value");
            // the slider follows the property without raising its event, so the two never set each other back and forth
            Action follow = () => Set((float)propertyValue.GetValue(property), false);
            property.GetType().GetEvent("OnValueChanged").AddEventHandler(property, follow);
            m_onValueChanged.AddListener(v => propertyValue.SetValue(property, v));
            follow();
        }

        public float minValue
        {
            get => m_minValue;
            set
            {
                if (m_minValue == value)
                    return;
                m_minValue = value;
                Set(m_value, true);
            }
        }

        public float maxValue
        {
            get => m_maxValue;
            set
            {
                if (m_maxValue == value)
                    return;
                m_maxValue = value;
                Set(m_value, true);
            }
        }

        public bool wholeNumbers
        {
            get => m_wholeNumbers;
            set
            {
                if (m_wholeNumbers == value)
                    return;
                m_wholeNumbers = value;
                Set(m_value, true);
            }
        }

        public virtual float value
        {
            get => m_wholeNumbers ? Mathf.Round(m_value) : m_value;
            set => Set(value, true);
        }

        public float normalizedValue
        {
            get => Mathf.Approximately(m_minValue, m_maxValue) ? 0f : Mathf.InverseLerp(m_minValue, m_maxValue, value);
            set => this.value = Mathf.Lerp(m_minValue, m_maxValue, value);
        }

        public SliderEvent onValueChanged
        {
            get => m_onValueChanged;
            set => m_onValueChanged = value;
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float newValue = Mathf.Clamp(input, m_minValue, m_maxValue);
            if (m_wholeNumbers)
                newValue = Mathf.Round(newValue);
            if (m_value == newValue)
                return;
            m_value = newValue;
            if (sendCallback)
                m_onValueChanged.Invoke(newValue);
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField] float m_value;
        [SerializeField] float m_size = 0.2f;
        [SerializeField] ScrollEvent m_onValueChanged = new ScrollEvent();

        // 0..1
        public float value
        {
            get => m_value;
            set => Set(value, true);
        }

        // the part of the content that is in view, 0..1 (a scroll rect sets it)
        public float size
        {
            get => m_size;
            set => m_size = Mathf.Clamp01(value);
        }

        public ScrollEvent onValueChanged
        {
            get => m_onValueChanged;
            set => m_onValueChanged = value;
        }

        void Set(float input, bool sendCallback)
        {
            float newValue = Mathf.Clamp01(input);
            if (m_value == newValue)
                return;
            m_value = newValue;
            if (sendCallback)
                m_onValueChanged.Invoke(newValue);
        }
    }
}
