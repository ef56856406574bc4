// Stand-in for Unity's event system (UnityEngine.EventSystems): the selection is kept and select/deselect messages reach the components that handle them; there is no input module and no raycasting.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IScrollHandler : IEventSystemHandler
    {
        void OnScroll(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    // base of the UI components: the messages are virtual so that subclasses extend them
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public abstract class AbstractEventData
    {
        protected bool m_used;

        public virtual bool used => m_used;

        public virtual void Use()
        {
            m_used = true;
        }
    }

    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem m_eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_eventSystem = eventSystem;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 scrollDelta { get; set; }
        public Camera pressEventCamera { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_systems = new List<EventSystem>();

        GameObject m_currentSelected;
        bool m_selecting;

        // the active event system: the last one enabled
        public static EventSystem current
        {
            get
            {
                s_systems.RemoveAll(s => s == null);
                return s_systems.Count > 0 ? s_systems[s_systems.Count - 1] : null;
            }
            set
            {
                if (value == null)
                    return;
                s_systems.Remove(value);
                s_systems.Add(value);
            }
        }

        public GameObject currentSelectedGameObject => m_currentSelected;

        public bool alreadySelecting => m_selecting;

        // what the pointer is over: nothing is raycast here, so the start or a test sets it
        public GameObject pointerOverGameObject { get; set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            current = this;
        }

        protected override void OnDisable()
        {
            s_systems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        // the old selection is told it is deselected, then the new one that it is selected
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == m_currentSelected)
                return;
            m_selecting = true;
            try
            {
                GameObject previous = m_currentSelected;
                m_currentSelected = selected;
                if (previous != null)
                {
                    foreach (IDeselectHandler handler in previous.GetComponents<IDeselectHandler>())
                    {
                        if (Receives(handler))
                            handler.OnDeselect(pointer);
                    }
                }
                if (selected != null)
                {
                    foreach (ISelectHandler handler in selected.GetComponents<ISelectHandler>())
                    {
                        if (Receives(handler))
                            handler.OnSelect(pointer);
                    }
                }
            }
            finally
            {
                m_selecting = false;
            }
        }

        // as in Unity, a message goes only to components that are active and enabled
        static bool Receives(IEventSystemHandler handler)
        {
            return !(handler is Behaviour behaviour) || behaviour.isActiveAndEnabled;
        }

        public bool IsPointerOverGameObject()
        {
            return pointerOverGameObject != null && pointerOverGameObject.activeInHierarchy;
        }
    }
}
