using System.Collections.Generic;

namespace Binding
{
	// A text property made from a value: the text is made again only when the value changes.
	public class StringCachedProperty<T> : StringProperty
	{
		private T m_cached;
		private bool m_hasCache;

		// true when the value differs from the cached one (and caches it)
		public bool UpdateCache(T value)
		{
			if (m_hasCache && EqualityComparer<T>.Default.Equals(m_cached, value))
			{
				return false;
			}
			m_cached = value;
			m_hasCache = true;
			return true;
		}

		// shows the value as its text when it changed
		public void SetCached(T value)
		{
			if (UpdateCache(value))
			{
				this.value = value == null ? string.Empty : value.ToString();
			}
		}
	}
}
