using System;
using System.Collections.Generic;

namespace Binding.Base
{
    // A value of a view model; setting a different value notifies what is bound to it.
    public class Property<T>
    {
        private T m_value;

        public event Action OnValueChanged;

        // the field name of the property on its binding target, for messages
        public string instanceName { get; set; }

        public Property(T startValue)
        {
            m_value = startValue;
        }

        public T value
        {
            get { return m_value; }
            set
            {
                if (!IsValueDifferent(value))
                {
                    return;
                }
                m_value = value;
                OnValueChanged?.Invoke();
            }
        }

        public T GetValue()
        {
            return m_value;
        }

        protected virtual bool IsValueDifferent(T value)
        {
            return !EqualityComparer<T>.Default.Equals(m_value, value);
        }

        public override string ToString()
        {
            return m_value == null ? string.Empty : m_value.ToString();
        }
    }
}
