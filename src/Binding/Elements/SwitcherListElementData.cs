using System;
using System.Collections.Generic;

namespace Binding.Elements
{
	// A list row that switches between values (left and right); it shows the current value's text.
	public class SwitcherListElementData<T> : BaseListElementData
	{
		private readonly List<T> m_values = new List<T>();
		private readonly Func<T, string> m_toText;
		private int m_index;

		public readonly StringProperty text = new StringProperty();

		public event Action onChanged;

		public SwitcherListElementData() : this(null)
		{
		}

		public SwitcherListElementData(Func<T, string> toText)
		{
			m_toText = toText;
		}

		public bool isEmpty => m_values.Count == 0;

		public T item => m_values.Count > 0 ? m_values[m_index] : default(T);

		public int index
		{
			get { return m_index; }
			set
			{
				int clamped = m_values.Count == 0 ? 0 : Math.Max(0, Math.Min(value, m_values.Count - 1));
				bool changed = clamped != m_index;
				m_index = clamped;
				UpdateText();
				if (changed)
				{
					onChanged?.Invoke();
				}
			}
		}

		public void Init(IEnumerable<T> values)
		{
			m_values.Clear();
			m_values.AddRange(values);
			Validate();
		}

		public void Add(T value)
		{
			m_values.Add(value);
		}

		public void Clear()
		{
			m_values.Clear();
			m_index = 0;
		}

		// keeps the index inside the values after they changed and tells that the value may be new
		public void Validate()
		{
			m_index = m_values.Count == 0 ? 0 : Math.Max(0, Math.Min(m_index, m_values.Count - 1));
			UpdateText();
			onChanged?.Invoke();
		}

		private void UpdateText()
		{
			T current = item;
			text.value = m_toText != null ? m_toText(current) : current?.ToString();
		}
	}
}
