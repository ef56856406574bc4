using UnityEngine;

// A settings asset of which there is one, loaded from Resources by its type name; the asset's values are read
// from the data of that name in Resources (<type name>.json) where the data is shipped.
public class ScriptableSingleton<T> : ScriptableObject where T : ScriptableSingleton<T>
{
	private static T m_instance;

	public static T instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = Resources.Load<T>(typeof(T).Name);
				TextAsset data = Resources.Load<TextAsset>(typeof(T).Name);
				if (m_instance != null && data != null)
				{
					JsonUtility.FromJsonOverwrite(data.text, m_instance);
				}
			}
			return m_instance;
		}
	}
}
