using System;
using UnityEngine;

// A Color32? in a form the engine's serializer can keep (it cannot keep nullables): a flag and a value.
[Serializable]
public class Color32NullableSupport
{
    [SerializeField] private bool m_hasValue;
    [SerializeField] private Color32 m_value;

    public void InitFrom(Color32? color)
    {
        m_hasValue = color.HasValue;
        m_value = color.GetValueOrDefault();
    }

    public Color32? GetNullable()
    {
        return m_hasValue ? m_value : (Color32?)null;
    }
}
