using System;
using System.Collections.Generic;

namespace Binding
{
	// An item of a bound list; the list marks which of its items are selected.
	public class BaseListElementData : Base.BaseBindingTarget
	{
		public bool selected { get; internal set; }

		public virtual void OnDestroy()
		{
		}
	}

	// A list of a view model: its view shows an element for each item, keeps the selection and passes on
	// the clicks.
	public class ListProperty
	{
		private readonly List<BaseListElementData> m_items = new List<BaseListElementData>();

		public event Action<BaseListElementData> OnSelectionChanged;
		public event Action<BaseListElementData> OnClick;
		// the view scrolls to the item of this index
		public event Action<int> OnScrollTo;

		public bool multiSelection { get; set; }

		public int count => m_items.Count;

		public IEnumerable<BaseListElementData> value
		{
			get { return m_items; }
			set
			{
				// the new items are read first: they may come from a query over the old ones
				var items = value != null ? new List<BaseListElementData>(value) : null;
				Clear();
				if (items != null)
				{
					m_items.AddRange(items);
				}
			}
		}

		public BaseListElementData this[int index] => m_items[index];

		public void Add(BaseListElementData item)
		{
			m_items.Add(item);
		}

		public void Insert(int index, BaseListElementData item)
		{
			m_items.Insert(index, item);
		}

		public void Remove(BaseListElementData item)
		{
			int index = m_items.IndexOf(item);
			if (index >= 0)
			{
				RemoveAt(index);
			}
		}

		public void RemoveAt(int index)
		{
			m_items[index].OnDestroy();
			m_items.RemoveAt(index);
		}

		public void Clear()
		{
			foreach (BaseListElementData item in m_items)
			{
				item.OnDestroy();
			}
			m_items.Clear();
		}

		public int IndexOf(BaseListElementData item)
		{
			return m_items.IndexOf(item);
		}

		public int IndexOf<T>(Predicate<T> match) where T : BaseListElementData
		{
			return m_items.FindIndex(item => item is T typed && match(typed));
		}

		public BaseListElementData Find(Predicate<BaseListElementData> match)
		{
			return m_items.Find(match);
		}

		public BaseListElementData GetByIndex(int index)
		{
			return GetByIndex<BaseListElementData>(index);
		}

		public T GetByIndex<T>(int index) where T : BaseListElementData
		{
			return index >= 0 && index < m_items.Count ? m_items[index] as T : null;
		}

		public void ForEach<T>(Action<T> action) where T : BaseListElementData
		{
			foreach (BaseListElementData item in m_items.ToArray())
			{
				if (item is T typed)
				{
					action(typed);
				}
			}
		}

		public void Sort()
		{
			m_items.Sort((a, b) => a is IComparable comparable ? comparable.CompareTo(b) : 0);
		}

		public void Sort(Comparison<BaseListElementData> comparison)
		{
			m_items.Sort(comparison);
		}

		public BaseListElementData GetSelected()
		{
			return m_items.Find(item => item.selected);
		}

		public int GetSelectedIndex()
		{
			return m_items.FindIndex(item => item.selected);
		}

		// selects the item of the index (kept inside the list); the view scrolls to it when asked
		public void Selection(int index, bool scrollTo = false)
		{
			if (m_items.Count == 0)
			{
				return;
			}
			index = Math.Max(0, Math.Min(index, m_items.Count - 1));
			BaseListElementData item = m_items[index];
			if (!multiSelection)
			{
				foreach (BaseListElementData other in m_items)
				{
					other.selected = false;
				}
			}
			item.selected = true;
			OnSelectionChanged?.Invoke(item);
			if (scrollTo)
			{
				ScrollTo(index);
			}
		}

		public void Selection(BaseListElementData item, bool scrollTo = false)
		{
			int index = m_items.IndexOf(item);
			if (index >= 0)
			{
				Selection(index, scrollTo);
			}
		}

		public void SelectionAll(bool selected)
		{
			foreach (BaseListElementData item in m_items)
			{
				item.selected = selected;
			}
		}

		public void ScrollTo(int index)
		{
			OnScrollTo?.Invoke(index);
		}

		// what the view does when the player clicks an element
		public void Click(BaseListElementData item)
		{
			Selection(item);
			OnClick?.Invoke(item);
		}
	}
}
