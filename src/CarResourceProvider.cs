using UnityEngine;

// The shared resources of the car effects (the exhaust smoke particles), found in the scene.
public class CarResourceProvider : MonoBehaviour
{
	private static CarResourceProvider s_instance;

	public ParticleSystem exhaustSmoke;

	public static CarResourceProvider instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = FindObjectOfType<CarResourceProvider>();
			}
			return s_instance;
		}
	}

	private void Awake()
	{
		if (s_instance == null)
		{
			s_instance = this;
		}
	}

	private void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
		}
	}
}
