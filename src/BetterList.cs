using System;
using System.Collections;
using System.Collections.Generic;

// A list over a plain array that keeps its storage when cleared (sound effects that start and stop often).
public class BetterList<T> : IEnumerable<T>
{
	private T[] m_buffer = new T[8];
	private int m_size;

	public int size
	{
		get { return m_size; }
	}

	public T this[int index]
	{
		get
		{
			if (index < 0 || index >= m_size)
				throw new ArgumentOutOfRangeException(nameof(index));
			return m_buffer[index];
		}
		set
		{
			if (index < 0 || index >= m_size)
				throw new ArgumentOutOfRangeException(nameof(index));
			m_buffer[index] = value;
		}
	}

	public void Add(T item)
	{
		if (m_size == m_buffer.Length)
			Array.Resize(ref m_buffer, m_buffer.Length * 2);
		m_buffer[m_size++] = item;
	}

	public bool Contains(T item)
	{
		return Array.IndexOf(m_buffer, item, 0, m_size) >= 0;
	}

	public void RemoveAt(int index)
	{
		if (index < 0 || index >= m_size)
			throw new ArgumentOutOfRangeException(nameof(index));
		m_size--;
		Array.Copy(m_buffer, index + 1, m_buffer, index, m_size - index);
		m_buffer[m_size] = default(T);
	}

	// empties the list; the storage is kept
	public void Clear()
	{
		Array.Clear(m_buffer, 0, m_size);
		m_size = 0;
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < m_size; i++)
			yield return m_buffer[i];
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
