using UnityEngine;

// A settings asset of which there is one, loaded from Resources by its type name.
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
			}
			return m_instance;
		}
	}
}
