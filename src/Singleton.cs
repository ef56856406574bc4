using UnityEngine;

// A scene object of which there is one: found in the scene, or made when there is none.
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
	private static T m_instance;

	public static T instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = FindObjectOfType<T>();
				if (m_instance == null)
				{
					m_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
			}
			return m_instance;
		}
	}

	protected virtual void Awake()
	{
		if (m_instance == null)
		{
			m_instance = (T)this;
		}
	}
}
