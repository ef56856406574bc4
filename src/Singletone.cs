using System;
using UnityEngine;

// The one instance of a service class: a scene component (found, or made on an object of its own) or a
// plain class made on first use.
public static class Singletone<T> where T : class
{
	private static T m_instance;

	public static T instance
	{
		get
		{
			if (m_instance == null || (m_instance is UnityEngine.Object obj && obj == null))
				m_instance = Create();
			return m_instance;
		}
	}

	private static T Create()
	{
		if (typeof(Component).IsAssignableFrom(typeof(T)))
		{
			var found = UnityEngine.Object.FindObjectOfType(typeof(T)) as T;
			if (found != null)
				return found;
			var go = new GameObject(typeof(T).Name);
			UnityEngine.Object.DontDestroyOnLoad(go);
			return go.AddComponent(typeof(T)) as T;
		}
		return (T)Activator.CreateInstance(typeof(T), true);
	}
}
