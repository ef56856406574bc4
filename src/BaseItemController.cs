/*
 * Runs one row of a list view. On Start it walks up the transform parents to find the owning
 * IListView and then takes items through SetItem. It keeps the bindable width and height, the
 * RectTransform size and the item's stored size in step, and can ask the list to recalculate.
 * Clicks go to the list view first, then to the item, and double clicks are forwarded when the
 * list view reports one.
 */
using Binding;
using Binding.Base;
using UnityEngine;
using UnityEngine.Assertions;

public class BaseItemController<T> : BaseBindingBehaviourTarget
	where T : BaseListItem
{
    public int index { get; set; }
    public bool viewed { get; set; }

    RectTransform m_rectTransform;
    public RectTransform rectTransform
    {
        get
        {
            if (m_rectTransform == null)
                m_rectTransform = transform as RectTransform;
            return m_rectTransform;
        }
    }

    protected IListView<T> m_controller;
    public IListView<T> controller
    {
        get { return m_controller; }
    }

    protected ElementNavigate m_elementNavigate;

    protected T m_item;
    public T item
    {
        get { return m_item; }
    }

    public Property<bool> selected = new BoolProperty(false);
    public Property<float> width = new FloatProperty(0);
    public Property<float> height = new FloatProperty(0);

    protected virtual void Awake()
    {
        viewed = false;
        // Selecting the row also selects the ElementNavigate found in Initialize; before Start
        // runs that field is null and nothing happens.
        selected.OnValueChanged += () =>
        {
            if (selected.value && m_elementNavigate != null)
                m_elementNavigate.Select(false);
        };
    }

    protected virtual void Start()
    {
        Initialize();
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    protected virtual void Initialize()
    {
        // The nearest ancestor with an IListView<T> wins; if none exists the controller stays null
        // and ChangeSize does nothing.
        Transform parent = transform.parent;
        while (parent != null)
        {
            IListView<T> controller = parent.GetComponent<IListView<T>>();
            if (controller != null)
            {
                SetController(controller);
                break;
            }

            parent = parent.parent;
        }

        m_elementNavigate = GetComponent<ElementNavigate>();
    }

    public virtual void SetController(IListView<T> controller)
    {
        m_controller = controller;
    }

    public virtual void SetItem(T newItem)
    {
        m_item = newItem;
        if (newItem == null)
            return;

        // Resizes only when the item's size differs from the current bindings, for example an item
        // of 100x40 against a row bound at 100x30.
        if (width.value != newItem.width || height.value != newItem.height)
            ChangeSize(new Vector2(newItem.width, newItem.height), true);
    }

    public virtual void SetSelected(bool select)
    {
        selected.value = select;
    }

    public void ChangeSize(Vector2 newSize, bool recalcList = true)
    {
        if (m_controller == null)
            return;

        if (index >= 0 && index < m_controller.GetCount())
        {
            T item = m_controller.GetItem(index);
            if (item == null)
                return;

            width.value = newSize.x;
            height.value = newSize.y;

            rectTransform.sizeDelta = newSize;

            // The comparison runs before the item is updated, so it sees the old size;
            // recalculation happens only on a real change and when recalcList is true.
            bool needRecalc = (item.width != newSize.x || item.height != newSize.y) && recalcList;
            item.width = newSize.x;
            item.height = newSize.y;

            if (needRecalc)
            { 
                m_controller.RecalcList();
            }
        }
    }

    public virtual void OnClick()
    {
        GameInput.InputManager.PlayClickSound();
        bool dbl = false;
        if (m_controller != null)
        {
            // The list view's return value decides whether this click counts as a double click.
            dbl = m_controller.OnClick(index);
        }

        m_item?.OnClick();

        if (dbl)
            OnDoubleClick();

    }

    public virtual void OnUpMouse()
    {
    }

    public virtual void OnDoubleClick()
    {
        m_controller?.OnDoubleClick(index);
        m_item?.OnDoubleClick();
    }
}
