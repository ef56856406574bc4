/*
 * Shows a long list of items by binding a small pool of reused controllers, just enough to fill
 * the viewport plus two, instead of one object per item. CalcCount gives every item an offset
 * along the scroll axis and sizes the Content rect so the ScrollRect covers the whole list. Scroll
 * events go to OnScrollChange, which turns the scroll position into a pixel offset, finds topIndex
 * by binary search and sets m_poolChanged. Update then calls UpdatePool, which binds pool element
 * i to item topIndex + i and places it relative to the offset. Adding, inserting or removing items
 * does not lay them out again, so callers must follow with ApplyChangeList or RecalcList (or pass
 * safeScroll).
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ListView<T, TS> : MonoBehaviour, IListView<T> where T : BaseListItem where TS : BaseItemController<T>
{
	/// <summary>
	/// When true, pooled controllers with no item stay active as blank rows, the pool size is
	/// capped at the item count, and RebuildPool ignores its argument.
	/// </summary>
	public bool buildWithEmptyLines;

	/// <summary>
	/// Makes ScrollTo return at once, including the scroll the selectedIndex setter triggers.
	/// </summary>
	public bool disableInstantScroll;

	/// <summary>
	/// -1 means nothing is selected.
	/// </summary>
	protected int m_selectedIndex;

	private ScrollRect m_scrollRect;

	private RectTransform m_scrollContainer;

	public EListViewOrientation orientation;

	[SerializeField]
	private TS m_prefabItem;

	private RectTransform m_viewport;

	public Action onChangeSelectedIndex;

	public Action<int> onClick;

	public Action<int> onDoubleClick;

	public Action<IBaseListItem> onAddItem;

	public Action<IBaseListItem> onRemoveItem;

	public Action onChangeList;

	/// <summary>
	/// Items are laid out along the scroll axis in list order; CalcCount writes each one's
	/// offsetIndex, width and height.
	/// </summary>
	public List<T> items { get; } = new List<T>();

	public virtual int selectedIndex
	{
		get
		{
			return m_selectedIndex;
		}
		// Clamps the stored index: anything below -1 becomes -1, and anything at or past the end
		// becomes Count - 1. For example, 3 items and a value of 7 store 2, and an empty list
		// stores -1. The change test compares the old index with the requested value, not the
		// clamped one.
		set
		{
			int selectedIndex = this.selectedIndex;
			if (value < -1)
			{
				m_selectedIndex = -1;
			}
			else if (value >= items.Count)
			{
				m_selectedIndex = items.Count - 1;
			}
			else
			{
				m_selectedIndex = value;
			}
			if (selectedIndex != value)
			{
				// The pool is rebound on the next Update so the selection highlight moves.
				m_poolChanged = true;
				onChangeSelectedIndex.SafeCall();
			}
			// Any real selection is scrolled into view.
			if (m_selectedIndex >= 0)
			{
				ScrollTo(m_selectedIndex);
			}
		}
	}

	public ScrollRect scrollRect => m_scrollRect;

	public Transform contentContainer => m_contentContainer;

	public T this[int indexer] => items[indexer];

	public TS prefabItem => m_prefabItem;

	private float m_viewWidth { get; set; }

	private float m_viewHeight { get; set; }

	private float m_totalWidth { get; set; }

	private float m_totalHeight { get; set; }

	/// <summary>
	/// Number of pooled rows along each axis; the cross axis is always 1.
	/// </summary>
	private int m_countInVertical { get; set; }

	private int m_countInHorizontal { get; set; }

	private int m_oldCountVertical { get; set; }

	private int m_oldCountHorizontal { get; set; }

	private RectTransform m_contentContainer { get; set; }

	/// <summary>
	/// Index of the item bound to pool element 0, set from the scroll offset.
	/// </summary>
	public int topIndex { get; private set; }

	protected List<TS> m_pool = new List<TS>();

	/// <summary>
	/// Starts at a value topIndex never takes, so the first Update marks the pool for rebinding.
	/// </summary>
	private int m_lastIndex = -99;

	/// <summary>
	/// Current scroll distance in pixels along the scroll axis; UpdateItem subtracts it to place
	/// the rows.
	/// </summary>
	private Vector2 m_offsetXY = Vector2.zero;

	private bool m_poolChanged;

	private Vector2 m_lastOffsetXY;

	/// <summary>
	/// Last screen size that was laid out; OnEnable zeroes it to force a new layout.
	/// </summary>
	private int[] m_screenSize = new int[2];

	private Vector2 m_defaultElementSize = Vector2.zero;

	private TS m_instancePrefab;

	/// <summary>
	/// Reset to 0 before each layout, so CalcCount always starts from the first item.
	/// </summary>
	private int m_lastAddedItem;

	/// <summary>
	/// Delays the reaction to a screen resize by one frame.
	/// </summary>
	private int m_changeFrameSkipper;

	private float m_timeClick;

	private const float m_doubleClickDT = 0.2f;

	private int m_currentClickIndex;

	private const int ADDITIONAL_VISIBLE_BUFFER = 2;

	/// <summary>
	/// With no scrollbars, the component listens to the ScrollRect's normalized position; otherwise
	/// it listens to each scrollbar that exists. Without a ScrollRect, nothing drives the list.
	/// </summary>
	private void Awake()
	{
		m_scrollRect = GetComponent<ScrollRect>();
		if (!(m_scrollRect != null))
		{
			return;
		}
		if (m_scrollRect.verticalScrollbar == null && m_scrollRect.horizontalScrollbar == null)
		{
			m_scrollRect.onValueChanged.AddListener((Vector2 x) => OnScrollChange(x));
			return;
		}
		m_scrollRect.verticalScrollbar?.onValueChanged.AddListener(OnScrollVertical);
		m_scrollRect.horizontalScrollbar?.onValueChanged.AddListener(OnScrollHorizontal);
	}

	/// <summary>
	/// Creates or finds the containers before the first layout; the zeroed screen size makes Update
	/// run RecalcList again on a later frame.
	/// </summary>
	private void OnEnable()
	{
		SearchViewport();
		m_screenSize[0] = 0;
		m_screenSize[1] = 0;
		m_changeFrameSkipper = 0;
		RecalcList();
	}

	private void Update()
	{
		// A size change sets the skipper on the first frame, and the next frame records the size
		// and runs RecalcList. That return skips UpdatePool because RecalcList has already rebound
		// the pool.
		if (m_screenSize[0] != Screen.width || m_screenSize[1] != Screen.height)
		{
			if (m_changeFrameSkipper > 0)
			{
				m_screenSize[0] = Screen.width;
				m_screenSize[1] = Screen.height;
				m_changeFrameSkipper = 0;
				RecalcList();
				return;
			}
			else
			{
				m_changeFrameSkipper++;
			}
		}
		if (topIndex != m_lastIndex)
		{
			m_lastIndex = topIndex;
			m_poolChanged = true;
		}
		UpdatePool();
	}

	public void UpdateList()
	{
		m_poolChanged = true;
	}

	private void UpdatePool()
	{
		if (m_poolChanged)
		{
			for (int i = 0; i < m_pool.Count; i++)
			{
				UpdateItem(i);
			}
			m_poolChanged = false;
		}
	}

	/// <summary>
	/// Pool element elementIndex shows item topIndex + elementIndex. Vertically its y is offset
	/// minus the item's offsetIndex: an item at 120 with the list scrolled by 100 sits at -20 under
	/// the top-pivoted container. Horizontally its x is offsetIndex minus offset.
	/// </summary>
	private void UpdateItem(int elementIndex)
	{
		int num = topIndex + elementIndex;
		TS val = m_pool[elementIndex];
		if (num >= 0 && num < items.Count)
		{
			T val2 = items[num];
			if (!val.gameObject.activeSelf)
			{
				val.gameObject.SetActive(true);
			}
			float num2 = ((orientation != EListViewOrientation.Vertical) ? (val2.offsetIndex - m_offsetXY.x) : (m_offsetXY.y - val2.offsetIndex));
			val.rectTransform.sizeDelta = new Vector2(val2.width, val2.height);
			val.rectTransform.anchoredPosition = ((orientation != EListViewOrientation.Vertical) ? new Vector2(num2, val.rectTransform.anchoredPosition.y) : new Vector2(val.rectTransform.anchoredPosition.x, num2));
			if (m_poolChanged)
			{
				val.index = num;
				val.SetItem(val2);
			}
			val.SetSelected(num == selectedIndex);
			ElementNavigate elementNavigate = val.GetComponent<ElementNavigate>();
			if (elementNavigate != null)
			{
				// Navigation is disabled on rows whose item is exactly HeaderListSettingsItem;
				// subclasses are not matched.
				elementNavigate.enabled = val2.GetType() != typeof(HeaderListSettingsItem);
			}
		}
		else
		{
			// Slots past the end of the list are cleared and stay visible only with
			// buildWithEmptyLines.
			val.SetItem(null);
			val.gameObject.SetActive(buildWithEmptyLines);
		}
	}

	/// <summary>
	/// Builds bounds centred on the world position, sized by the rect times uiScaleFactor, and
	/// optionally grown to take in the children. A null transform gives zero bounds. Callers here
	/// use only the size.
	/// </summary>
	private Bounds CalculateBounds(RectTransform transformObject, float uiScaleFactor = 1f, bool calcChilds = false)
	{
		if (transformObject == null)
		{
			return default(Bounds);
		}
		Bounds result = new Bounds(transformObject.position, new Vector3(transformObject.rect.width, transformObject.rect.height, 0f) * uiScaleFactor);
		if (calcChilds && transformObject.childCount > 0)
		{
			foreach (RectTransform item in transformObject)
			{
				Bounds bounds = new Bounds(item.position, new Vector3(item.rect.width, item.rect.height, 0f) * uiScaleFactor);
				result.Encapsulate(bounds);
			}
		}
		return result;
	}

	/// <summary>
	/// Selects the first matching item; with no match the selection is left unchanged.
	/// </summary>
	public void Reselect(T item)
	{
		for (int i = 0; i < GetCount(); i++)
		{
			if (this[i] == item)
			{
				selectedIndex = i;
				break;
			}
		}
	}

	public int GetTopIndex()
	{
		return topIndex;
	}

	public int GetCount()
	{
		return items.Count;
	}

	/// <summary>
	/// Controllers are not destroyed: RebuildPool(0) hides them all unless buildWithEmptyLines is
	/// set.
	/// </summary>
	public void Clear()
	{
		ClearSelection();
		items.Clear();
		RebuildPool(0);
	}

	public T GetItem(int index)
	{
		if (index < 0 || index >= items.Count)
		{
			return null;
		}
		return items[index];
	}

	public T GetSelectedItem()
	{
		return GetItem(selectedIndex);
	}

	public int GetSelectedIndex()
	{
		return selectedIndex;
	}

	public int IndexOf(T item)
	{
		return items.IndexOf(item);
	}

	/// <summary>
	/// The previous click time and index are saved before they are overwritten, and a double click
	/// needs the same index within 0.2 seconds of unscaled time. Clicks on index 3 at 5.00 and 5.15
	/// give a gap of 0.15, so it is a double click and the method returns true. onClick and the
	/// selection change happen for every click, double or not.
	/// </summary>
	public virtual bool OnClick(int index)
	{
		int currentClickIndex = m_currentClickIndex;
		float timeClick = m_timeClick;
		m_timeClick = Time.unscaledTime;
		m_currentClickIndex = index;
		onClick.SafeCall(index);
		selectedIndex = index;
		if (Time.unscaledTime - timeClick <= 0.2f && currentClickIndex == index)
		{
			OnDoubleClick(index);
			return true;
		}
		return false;
	}

	public virtual void OnDoubleClick(int index)
	{
		onDoubleClick.SafeCall(index);
	}

	/// <summary>
	/// Reads the scrollbar value if there is one, else the normalized position; vertically 1 is the
	/// top.
	/// </summary>
	public float GetScroll()
	{
		if (orientation != EListViewOrientation.Vertical)
		{
			if (m_scrollRect.horizontalScrollbar == null)
			{
				return m_scrollRect.horizontalNormalizedPosition;
			}
			return m_scrollRect.horizontalScrollbar.value;
		}
		if (m_scrollRect.verticalScrollbar == null)
		{
			return m_scrollRect.verticalNormalizedPosition;
		}
		return m_scrollRect.verticalScrollbar.value;
	}

	/// <summary>
	/// If a pooled controller already shows the item and both its edges along the axis lie inside
	/// the viewport, nothing moves. Otherwise the position is index / (Count - 1), which ignores
	/// differing item sizes: index 5 of 11 gives 0.5. Vertical positions are inverted because 1 is
	/// the top.
	/// </summary>
	public void ScrollTo(int scrollIndex)
	{
		if (disableInstantScroll)
		{
			return;
		}
		if (scrollIndex < 0)
		{
			scrollIndex = 0;
		}
		TS controller = GetController(scrollIndex);
		if (controller != null)
		{
			Rect rect = m_viewport.rect;
			Rect rect2 = RectRelativeTo(controller.rectTransform, m_viewport);
			Vector2 vector;
			Vector2 vector2;
			if (orientation == EListViewOrientation.Horizontal)
			{
				vector = new Vector2(rect2.xMin, rect.y);
				vector2 = new Vector2(rect2.xMax, rect.y);
			}
			else
			{
				vector = new Vector2(rect.x, rect2.y);
				vector2 = new Vector2(rect.x, rect2.yMax);
			}
			if (rect.Contains(vector) && rect.Contains(vector2))
			{
				return;
			}
		}
		float num = ((scrollIndex > 0) ? ((float)scrollIndex / (float)(items.Count - 1)) : 0f);
		if (orientation == EListViewOrientation.Vertical)
		{
			num = 1f - num;
		}
		if (m_scrollRect != null)
		{
			Vector2 vector3 = ((orientation == EListViewOrientation.Vertical) ? new Vector2(0f, num) : new Vector2(num, 0f));
			// The scroll event, the scrollbar value and normalizedPosition are all set, velocity
			// is zeroed so inertia does not carry on, and OnScrollChange is called directly so
			// topIndex updates at once.
			m_scrollRect.OnScroll(new PointerEventData(EventSystem.current)
			{
				position = vector3
			});
			if (orientation == EListViewOrientation.Vertical && m_scrollRect.verticalScrollbar != null)
			{
				if (m_scrollRect.verticalScrollbar != null)
				{
					m_scrollRect.verticalScrollbar.value = num;
				}
			}
			else if (m_scrollRect.horizontalScrollbar != null && m_scrollRect.horizontalScrollbar != null)
			{
				m_scrollRect.horizontalScrollbar.value = num;
			}
			m_scrollRect.normalizedPosition = vector3;
			m_scrollRect.velocity = Vector2.zero;
			OnScrollChange(vector3);
		}
	}

	public void ScrollTo(T item)
	{
		ScrollTo(items.IndexOf(item));
	}

	public virtual void ClearSelection()
	{
		selectedIndex = -1;
	}

	/// <summary>
	/// Call after editing items so offsets, the content size and the pool follow the new list.
	/// </summary>
	public void ApplyChangeList()
	{
		m_poolChanged = true;
		CalcCount();
	}

	/// <summary>
	/// Each item's offsetIndex is the sum of the sizes before it. An item whose width and height
	/// are both at most 0.1 takes the prefab size. With a prefab height of 40 and stored heights 0,
	/// 60 and 0, the offsets are 0, 40 and 100 and the total is 140. An empty list clears the view
	/// instead.
	/// </summary>
	private void CalcCount()
	{
		m_totalHeight = 0f;
		m_totalWidth = 0f;
		m_countInHorizontal = 0;
		m_countInVertical = 0;
		if (items.Count == 0)
		{
			topIndex = 0;
			m_lastIndex = -1;
			CalcViewportCount();
			Clear();
			return;
		}
		m_lastAddedItem = 0;
		float num = 0f;
		if (m_lastAddedItem < 0 || m_lastAddedItem >= items.Count)
		{
			m_lastAddedItem = 0;
		}
		for (int i = m_lastAddedItem; i < items.Count; i++)
		{
			items[i].offsetIndex = num;
			Vector2 vector = m_defaultElementSize;
			if (items[i].width > 0.1f || items[i].height > 0.1f)
			{
				vector = new Vector2(items[i].width, items[i].height);
			}
			else
			{
				items[i].defaultWidth = m_defaultElementSize.x;
				items[i].defaultHeight = m_defaultElementSize.y;
			}
			items[i].width = vector.x;
			items[i].height = vector.y;
			if (orientation == EListViewOrientation.Vertical)
			{
				num += vector.y;
				m_totalHeight += vector.y;
			}
			else
			{
				num += vector.x;
				m_totalWidth += vector.x;
			}
		}
		CalcViewportCount();
		// The pool is rebuilt when the row count differs from the stored old count; otherwise
		// existing controllers only get their owner back.
		if (orientation == EListViewOrientation.Vertical)
		{
			if (m_countInVertical != m_oldCountVertical)
			{
				RebuildPool(m_countInVertical);
			}
			else
			{
				ChangeControllerPool();
			}
		}
		if (orientation == EListViewOrientation.Horizontal)
		{
			if (m_countInHorizontal != m_oldCountHorizontal)
			{
				RebuildPool(m_countInHorizontal);
			}
			else
			{
				ChangeControllerPool();
			}
		}
	}

	/// <summary>
	/// Sets the owner on every pooled controller, but only when the first one has lost it.
	/// </summary>
	private void ChangeControllerPool()
	{
		if (m_pool.Count <= 0 || !(m_pool[0].controller == null))
		{
			return;
		}
		foreach (TS item in m_pool)
		{
			item.SetController(this);
		}
	}

	private void CalcViewportCount()
	{
		switch (orientation)
		{
		case EListViewOrientation.Vertical:
			// Rows are the floor of viewport length over prefab length, plus 2 for partly visible
			// rows at both ends: 300 / 40 gives 7 + 2 = 9. The 0.01 floor avoids dividing by zero.
			m_countInVertical = (int)MathTools.Round(m_viewHeight / Mathf.Max(0.01f, m_defaultElementSize.y), MathTools.RoundMode.RndDown) + 2;
			if (buildWithEmptyLines)
			{
				m_countInVertical = Mathf.Min(items.Count, m_countInVertical);
			}
			m_countInHorizontal = 1;
			// Content gets the full list length so the ScrollRect range covers every item, while
			// VirtualContent, which holds the pool, stays viewport-sized.
			m_scrollContainer.sizeDelta = new Vector2(m_scrollContainer.sizeDelta.x, m_totalHeight);
			break;
		case EListViewOrientation.Horizontal:
			m_countInHorizontal = (int)MathTools.Round(m_viewWidth / Mathf.Max(0.01f, m_defaultElementSize.x), MathTools.RoundMode.RndDown) + 2;
			if (buildWithEmptyLines)
			{
				m_countInHorizontal = Mathf.Min(items.Count, m_countInHorizontal);
			}
			m_countInVertical = 1;
			m_scrollContainer.sizeDelta = new Vector2(m_totalWidth, m_scrollContainer.sizeDelta.y);
			break;
		}
		m_contentContainer.sizeDelta = m_viewport.sizeDelta;
	}

	/// <summary>
	/// Needs the viewport containers from OnEnable. It measures the viewport and prefab, and the
	/// first call creates one instance that also joins the pool.
	/// </summary>
	public void RecalcList()
	{
		if (prefabItem == null)
		{
			GameLog.Print(AlertLevel.Error, "ListView", "Prefab not found for " + base.transform.name, null);
			return;
		}
		Vector3 size = CalculateBounds(m_viewport).size;
		m_viewHeight = size.y;
		m_viewWidth = size.x;
		m_defaultElementSize = CalculateBounds(m_prefabItem.rectTransform).size;
		if (m_instancePrefab == null)
		{
			m_instancePrefab = InstancePrefab(Vector3.zero, m_defaultElementSize);
		}
		m_totalHeight = 0f;
		m_totalWidth = 0f;
		m_countInHorizontal = 0;
		m_countInVertical = 0;
		if (items.Count == 0)
		{
			topIndex = 0;
			m_lastIndex = -1;
			Clear();
			return;
		}
		CalcCount();
		m_poolChanged = true;
		UpdatePool();
	}

	/// <summary>
	/// Returns null when the selected item is not bound to any pooled controller, for example when
	/// it is scrolled out of view.
	/// </summary>
	public TS GetSelectedController()
	{
		T item = GetItem(selectedIndex);
		foreach (TS item2 in m_pool)
		{
			if (item2.item == item)
			{
				return item2;
			}
		}
		return null;
	}

	public TS GetController(int index)
	{
		T item = GetItem(index);
		foreach (TS item2 in m_pool)
		{
			if (item2.item == item)
			{
				return item2;
			}
		}
		return null;
	}

	public virtual void Sort(IComparer<T> comparer)
	{
		items.Sort(comparer);
		CalcCount();
	}

	public virtual void Sort(Comparison<T> comparison)
	{
		items.Sort(comparison);
		CalcCount();
	}

	/// <summary>
	/// The pool only grows. When it is too large, the extra controllers at the tail are hidden
	/// (unless buildWithEmptyLines), not destroyed. New controllers start at prefab-size steps, and
	/// UpdateItem later puts them in their final place.
	/// </summary>
	private void RebuildPool(int count)
	{
		if (buildWithEmptyLines)
		{
			count = ((orientation != EListViewOrientation.Vertical) ? m_countInHorizontal : m_countInVertical);
		}
		if (m_pool.Count > count)
		{
			int num = m_pool.Count - count;
			int num2 = m_pool.Count - 1;
			if (!buildWithEmptyLines)
			{
				for (int i = 0; i < num; i++)
				{
					TS val = m_pool[num2 - i];
					if (val.gameObject.activeSelf)
					{
						val.gameObject.SetActive(false);
					}
				}
				return;
			}
			return;
		}
		int num3 = count - m_pool.Count;
		int count2 = m_pool.Count;
		Vector2 defaultElementSize = m_defaultElementSize;
		for (int j = 0; j < num3; j++)
		{
			Vector3 position = ((orientation == EListViewOrientation.Vertical) ? new Vector3(0f, -(count2 + j) * defaultElementSize.y, 0f) : new Vector3((float)j * defaultElementSize.x, 0f, 0f));
			InstancePrefab(position, defaultElementSize).gameObject.SetActive(buildWithEmptyLines);
		}
	}

	private TS InstancePrefab(Vector3 position, Vector2 size)
	{
		TS val = CreateObject(prefabItem.gameObject, Vector3.zero, Quaternion.identity, m_contentContainer);
		val.SetController(this);
		val.rectTransform.SetWidth(size.x);
		val.rectTransform.SetHeight(size.y);
		val.transform.SetParent(m_contentContainer, worldPositionStays: false);
		val.transform.localScale = Vector3.one;
		val.rectTransform.anchoredPosition = position;
		m_pool.Add(val);
		return val;
	}

	/// <summary>
	/// Can be overridden to supply instances; the copy takes the prefab's name, and the TS
	/// component is read from its root.
	/// </summary>
	protected virtual TS CreateObject(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
	{
		GameObject obj = UnityEngine.Object.Instantiate(prefab, position, rotation, parent);
		obj.transform.name = prefab.name;
		return obj.GetComponent<TS>();
	}

	/// <summary>
	/// Without safeScroll the new item is not laid out until ApplyChangeList or RecalcList. With
	/// it, the list is rebuilt and scrolled back to the previous top index.
	/// </summary>
	public virtual void AddItem(T item, bool safeScroll = false)
	{
		int topIndex = this.topIndex;
		items.Add(item);
		onAddItem.SafeCall(item);
		onChangeList.SafeCall();
		if (safeScroll)
		{
			RecalcList();
			ScrollTo(topIndex);
		}
	}

	public virtual void InsertItem(int index, T item)
	{
		items.Insert(index, item);
		onAddItem.SafeCall(item);
		onChangeList.SafeCall();
	}

	public virtual void AddRange(List<T> list, bool safeScroll = false)
	{
		int topIndex = this.topIndex;
		foreach (T item in list)
		{
			items.Add(item);
			onAddItem.SafeCall(item);
		}
		onChangeList.SafeCall();
		if (safeScroll)
		{
			RecalcList();
			ScrollTo(topIndex);
		}
	}

	public virtual void AddRange(T[] array, bool safeScroll = false)
	{
		int topIndex = this.topIndex;
		foreach (T val in array)
		{
			items.Add(val);
			onAddItem.SafeCall(val);
		}
		onChangeList.SafeCall();
		if (safeScroll)
		{
			RecalcList();
			ScrollTo(topIndex);
		}
	}

	public virtual void RemoveItem(T item, bool shouldScroll = true)
	{
		RemoveItem(items.IndexOf(item), shouldScroll);
	}

	/// <summary>
	/// Captures the item at the current top, clamped into range, before removing, so the view can
	/// return to it. If that item is the one removed, IndexOf gives -1 and ScrollTo falls back to
	/// the first item. The total length shrinks by the prefab size, not by the removed item's size,
	/// and offsets are not recomputed here.
	/// </summary>
	public virtual void RemoveItem(int index, bool shouldScroll = true)
	{
		m_lastAddedItem = 0;
		T val = null;
		if (items != null && index >= 0 && index < items.Count)
		{
			if (topIndex >= items.Count)
			{
				topIndex = ((items.Count > 0) ? (items.Count - 1) : 0);
			}
			val = items[topIndex];
			onRemoveItem.SafeCall(items[index]);
			items.RemoveAt(index);
		}
		Bounds bounds = CalculateBounds(prefabItem.transform as RectTransform);
		switch (orientation)
		{
		case EListViewOrientation.Vertical:
			m_totalHeight -= bounds.size.y;
			m_totalHeight = Mathf.Max(m_totalHeight, 0f);
			m_scrollContainer.sizeDelta = new Vector2(m_scrollContainer.sizeDelta.x, m_totalHeight);
			break;
		case EListViewOrientation.Horizontal:
			m_totalWidth -= bounds.size.x;
			m_totalWidth = Mathf.Max(m_totalWidth, 0f);
			m_scrollContainer.sizeDelta = new Vector2(m_totalWidth, m_scrollContainer.sizeDelta.y);
			break;
		}
		m_contentContainer.sizeDelta = m_viewport.sizeDelta;
		onChangeList.SafeCall();
		if (shouldScroll)
		{
			ScrollTo(val);
		}
	}

	public static Matrix4x4 TransformTo(Transform from, Transform to)
	{
		// Maps points from the from transform's local space into the to transform's local space.
		return to.worldToLocalMatrix * from.localToWorldMatrix;
	}

	/// <summary>
	/// Only the min and max corners are mapped, so the result is an axis-aligned rect that matches
	/// the true area only without rotation.
	/// </summary>
	public static Rect RectRelativeTo(RectTransform transform, Transform to)
	{
		Matrix4x4 matrix = TransformTo(transform, to);
		Rect rect = transform.rect;
		Vector3 vector = new Vector2(rect.xMin, rect.yMin);
		Vector3 vector2 = new Vector2(rect.xMax, rect.yMax);
		vector = matrix.MultiplyPoint(vector);
		vector2 = matrix.MultiplyPoint(vector2);
		rect.xMin = vector.x;
		rect.yMin = vector.y;
		rect.xMax = vector2.x;
		rect.yMax = vector2.y;
		return rect;
	}

	/// <summary>
	/// Finds or creates, under this object, a masked Viewport stretched to fill it, plus Content
	/// and VirtualContent as children of the viewport. Only direct children with those exact names
	/// are found. Content carries the scroll length, and VirtualContent parents the pool.
	/// </summary>
	private void SearchViewport()
	{
		if (m_viewport == null)
		{
			m_viewport = base.transform.Find("Viewport") as RectTransform;
			if (m_viewport == null)
			{
				GameObject obj = new GameObject("Viewport");
				obj.AddComponent<Mask>().showMaskGraphic = false;
				obj.AddComponent<CanvasRenderer>();
				Image obj2 = obj.AddComponent<Image>();
				obj2.raycastTarget = true;
				obj2.type = Image.Type.Sliced;
				obj2.fillCenter = true;
				m_viewport = obj.transform as RectTransform;
				m_viewport.SetParent(base.transform);
				RectTransform viewport = m_viewport;
				if (viewport != null)
				{
					RectTransform root = base.transform as RectTransform;
					viewport.anchoredPosition = Vector2.zero;
					viewport.anchorMin = Vector2.zero;
					viewport.anchorMax = Vector2.one;
					viewport.pivot = new Vector2(0.5f, 0.5f);
					viewport.localScale = Vector3.one;
					viewport.sizeDelta = root.rect.size;
					viewport.offsetMin = Vector2.zero;
					viewport.offsetMax = Vector2.zero;
				}
			}
		}
		if (m_scrollContainer == null && m_viewport != null)
		{
			m_scrollContainer = m_viewport.Find("Content") as RectTransform;
			if (m_scrollContainer == null)
			{
				GameObject obj3 = new GameObject("Content", typeof(RectTransform));
				m_scrollContainer = obj3.transform as RectTransform;
				m_scrollContainer.SetParent(m_viewport);
				RectTransform scrollContainer = m_scrollContainer;
				if (scrollContainer != null)
				{
					RectTransform viewport2 = m_viewport;
					scrollContainer.anchoredPosition = Vector2.zero;
					scrollContainer.anchorMin = Vector2.up;
					scrollContainer.anchorMax = Vector2.one;
					scrollContainer.pivot = ((orientation == EListViewOrientation.Vertical) ? new Vector2(0.5f, 1f) : new Vector2(1f, 0.5f));
					scrollContainer.localScale = Vector3.one;
					scrollContainer.sizeDelta = viewport2.rect.size;
					scrollContainer.offsetMin = Vector2.zero;
					scrollContainer.offsetMax = Vector2.zero;
				}
			}
		}
		if (!(m_contentContainer == null) || !(m_viewport != null))
		{
			return;
		}
		m_contentContainer = m_viewport.Find("VirtualContent") as RectTransform;
		if (m_contentContainer == null)
		{
			GameObject obj4 = new GameObject("VirtualContent", typeof(RectTransform));
			m_contentContainer = obj4.transform as RectTransform;
			m_contentContainer.SetParent(m_viewport);
			RectTransform contentContainer = m_contentContainer;
			if (contentContainer != null)
			{
				RectTransform viewport3 = m_viewport;
				contentContainer.anchoredPosition = Vector2.zero;
				contentContainer.anchorMin = Vector2.up;
				contentContainer.anchorMax = Vector2.one;
				contentContainer.pivot = ((orientation == EListViewOrientation.Vertical) ? new Vector2(0.5f, 1f) : new Vector2(1f, 0.5f));
				contentContainer.localScale = Vector3.one;
				contentContainer.sizeDelta = viewport3.rect.size;
				contentContainer.offsetMin = Vector2.zero;
				contentContainer.offsetMax = Vector2.zero;
			}
		}
	}

	public void OnScrollVertical(float scroll)
	{
		OnScrollChange(new Vector2(0f, scroll));
	}

	public void OnScrollHorizontal(float scroll)
	{
		OnScrollChange(new Vector2(scroll, 0f));
	}

	public void OnScrollChange(Vector2 newScroll)
	{
		if (m_pool.Count == 0)
		{
			m_lastOffsetXY = Vector2.zero;
			return;
		}
		// Flips y so 0 means the top.
		Vector2 vector = new Vector2(newScroll.x, 1f - newScroll.y);
		float num;
		float num2;
		Vector2 vector2;
		if (orientation == EListViewOrientation.Vertical)
		{
			num = vector.y;
			num2 = m_totalHeight - m_viewHeight;
			// When the content is shorter than the view there is no scroll range, so the offset
			// stays 0.
			if (num2 < 0f)
			{
				num2 = 0f;
			}
			// A total of 1000, a view of 300 and a normalized y of 0.25 give a fraction of 0.75
			// and an offset of 525.
			m_offsetXY = new Vector2(0f, num2 * num);
			num2 = m_offsetXY.y;
		}
		else
		{
			num = vector.x;
			num2 = m_totalWidth - m_viewWidth;
			if (num2 < 0f)
			{
				num2 = 0f;
			}
			m_offsetXY = new Vector2(num2 * num, 0f);
			num2 = m_offsetXY.x;
		}
		topIndex = SearchTopIndex(num2);
		vector2 = m_offsetXY - m_lastOffsetXY;
		m_lastOffsetXY -= vector2;
		m_poolChanged = true;
	}

	/// <summary>
	/// A lower-bound binary search finds the first item whose offsetIndex is at least the given
	/// offset, then steps back one to the item that starts before it. With offsets 0, 40, 80 and
	/// 120, a value of 90 finds index 3 and returns 2. A value of exactly 80 returns 1, one row
	/// early. It needs the ascending offsets that CalcCount writes.
	/// </summary>
	private int SearchTopIndex(float newIndex)
	{
		if (items.Count == 0)
		{
			return 0;
		}
		int num = 0;
		int num2 = items.Count;
		int num3 = 0;
		while (num < num2)
		{
			num3 = num + (num2 - num) / 2;
			if (items[num3].offsetIndex >= newIndex)
			{
				num2 = num3;
			}
			else
			{
				num = num3 + 1;
			}
		}
		int num4 = num2 - 1;
		if (num4 >= 0)
		{
			return num4;
		}
		return 0;
	}
}
