// Stand-in for Unity UI (UnityEngine.UI) ScrollRect: keeps its scroll position (0..1 per axis), moves the content rectangle to match, keeps its scrollbars in step and raises onValueChanged; there is no inertia or elastic animation.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] RectTransform m_content;
        [SerializeField] RectTransform m_viewport;
        [SerializeField] bool m_horizontal = true;
        [SerializeField] bool m_vertical = true;
        [SerializeField] MovementType m_movementType = MovementType.Elastic;
        [SerializeField] float m_scrollSensitivity = 1f;
        [SerializeField] Scrollbar m_horizontalScrollbar;
        [SerializeField] Scrollbar m_verticalScrollbar;
        [SerializeField] ScrollRectEvent m_onValueChanged = new ScrollRectEvent();
        // 0 = left / bottom, 1 = right / top
        [SerializeField] Vector2 m_normalizedPosition = new Vector2(0f, 1f);

        Vector2 m_velocity;
        Scrollbar m_listenedHorizontal;
        Scrollbar m_listenedVertical;
        bool m_updatingScrollbar;

        public RectTransform content
        {
            get => m_content;
            set => m_content = value;
        }

        public RectTransform viewport
        {
            get => m_viewport;
            set => m_viewport = value;
        }

        protected RectTransform viewRect => m_viewport != null ? m_viewport : transform as RectTransform;

        public bool horizontal
        {
            get => m_horizontal;
            set => m_horizontal = value;
        }

        public bool vertical
        {
            get => m_vertical;
            set => m_vertical = value;
        }

        public MovementType movementType
        {
            get => m_movementType;
            set => m_movementType = value;
        }

        public float scrollSensitivity
        {
            get => m_scrollSensitivity;
            set => m_scrollSensitivity = value;
        }

        public Vector2 velocity
        {
            get => m_velocity;
            set => m_velocity = value;
        }

        public Scrollbar horizontalScrollbar
        {
            get => m_horizontalScrollbar;
            set
            {
                m_horizontalScrollbar = value;
                ListenToScrollbars();
            }
        }

        public Scrollbar verticalScrollbar
        {
            get => m_verticalScrollbar;
            set
            {
                m_verticalScrollbar = value;
                ListenToScrollbars();
            }
        }

        public ScrollRectEvent onValueChanged
        {
            get => m_onValueChanged;
            set => m_onValueChanged = value;
        }

        public Vector2 normalizedPosition
        {
            get => m_normalizedPosition;
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get => m_normalizedPosition.x;
            set => SetNormalizedPosition(value, 0);
        }

        public float verticalNormalizedPosition
        {
            get => m_normalizedPosition.y;
            set => SetNormalizedPosition(value, 1);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ListenToScrollbars();
        }

        protected override void OnDisable()
        {
            StopListening();
            m_velocity = Vector2.zero;
            base.OnDisable();
        }

        void ListenToScrollbars()
        {
            StopListening();
            if (!isActiveAndEnabled)
                return;
            m_listenedHorizontal = m_horizontalScrollbar;
            m_listenedVertical = m_verticalScrollbar;
            if (m_listenedHorizontal != null)
                m_listenedHorizontal.onValueChanged.AddListener(SetHorizontalFromScrollbar);
            if (m_listenedVertical != null)
                m_listenedVertical.onValueChanged.AddListener(SetVerticalFromScrollbar);
        }

        void StopListening()
        {
            if (m_listenedHorizontal != null)
                m_listenedHorizontal.onValueChanged.RemoveListener(SetHorizontalFromScrollbar);
            if (m_listenedVertical != null)
                m_listenedVertical.onValueChanged.RemoveListener(SetVerticalFromScrollbar);
            m_listenedHorizontal = null;
            m_listenedVertical = null;
        }

        // a scrollbar moved by the user moves the view; one moved by this scroll rect does not move it back
        void SetHorizontalFromScrollbar(float value)
        {
            if (!m_updatingScrollbar)
                SetNormalizedPosition(value, 0);
        }

        void SetVerticalFromScrollbar(float value)
        {
            if (!m_updatingScrollbar)
                SetNormalizedPosition(value, 1);
        }

        // where the content and the view start along an axis and how long they are, in the view's units
        bool Measure(int axis, out float contentMin, out float contentLength, out float viewMin, out float viewLength)
        {
            contentMin = contentLength = viewMin = viewLength = 0f;
            RectTransform view = viewRect;
            if (m_content == null || view == null)
                return false;
            var corners = new Vector3[4];
            m_content.GetWorldCorners(corners);
            float min = float.MaxValue;
            float max = float.MinValue;
            foreach (Vector3 corner in corners)
            {
                float v = view.InverseTransformPoint(corner)[axis];
                min = Mathf.Min(min, v);
                max = Mathf.Max(max, v);
            }
            Rect viewBounds = view.rect;
            viewMin = axis == 0 ? viewBounds.xMin : viewBounds.yMin;
            viewLength = axis == 0 ? viewBounds.width : viewBounds.height;
            contentMin = min;
            contentLength = max - min;
            return true;
        }

        // how much longer than the view the content is along an axis (0 when it fits)
        float HiddenLength(int axis)
        {
            Measure(axis, out _, out float contentLength, out _, out float viewLength);
            return Mathf.Max(0f, contentLength - viewLength);
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_normalizedPosition[axis] == value)
                return;
            Vector2 position = m_normalizedPosition;
            position[axis] = value;
            m_normalizedPosition = position;
            bool measured = Measure(axis, out float contentMin, out float contentLength, out float viewMin, out float viewLength);
            float hidden = Mathf.Max(0f, contentLength - viewLength);
            if (hidden > 0f)
            {
                // place the content so that the given fraction of its hidden part lies before the view
                float wantedMin = viewMin - value * hidden;
                Vector3 local = m_content.localPosition;
                local[axis] += wantedMin - contentMin;
                m_content.localPosition = local;
            }
            Scrollbar scrollbar = axis == 0 ? m_horizontalScrollbar : m_verticalScrollbar;
            if (scrollbar != null)
            {
                if (measured)
                    scrollbar.size = contentLength > 0f ? viewLength / contentLength : 1f;
                m_updatingScrollbar = true;
                try
                {
                    scrollbar.value = value;
                }
                finally
                {
                    m_updatingScrollbar = false;
                }
            }
            m_onValueChanged.Invoke(m_normalizedPosition);
        }

        // the wheel moves the content by scrollDelta times the sensitivity, in the view's units
        // (the wheel turned up shows what is above, or on a horizontal-only view what is to the right)
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive())
                return;
            Vector2 shift = data.scrollDelta;
            shift.y = -shift.y;
            if (m_vertical && !m_horizontal)
            {
                if (Mathf.Abs(shift.x) > Mathf.Abs(shift.y))
                    shift.y = shift.x;
                shift.x = 0f;
            }
            if (m_horizontal && !m_vertical)
            {
                if (Mathf.Abs(shift.y) > Mathf.Abs(shift.x))
                    shift.x = shift.y;
                shift.y = 0f;
            }
            shift *= m_scrollSensitivity;
            // moving the content forward along an axis brings the view back towards that axis' start
            if (shift.x != 0f)
                ScrollBy(0, -shift.x);
            if (shift.y != 0f)
                ScrollBy(1, -shift.y);
        }

        void ScrollBy(int axis, float amount)
        {
            float hidden = HiddenLength(axis);
            if (hidden <= 0f)
                return;
            float value = m_normalizedPosition[axis] + amount / hidden;
            if (m_movementType != MovementType.Unrestricted)
                value = Mathf.Clamp01(value);
            SetNormalizedPosition(value, axis);
        }
    }
}
