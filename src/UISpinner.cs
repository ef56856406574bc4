using System.Collections;
using UnityEngine;

// The busy spinner shown over the screens while something loads (a car being built); it turns while shown.
public class UISpinner : MonoBehaviour
{
	private const float TURN_SPEED = 360f;

	private static UISpinner m_instance;
	private Coroutine m_waitCoroutine;

	public static bool isVisible => m_instance != null && m_instance.gameObject.activeSelf;

	private static UISpinner instance
	{
		get
		{
			if (m_instance == null)
			{
				var go = new GameObject("UISpinner");
				go.AddComponent<RectTransform>();
				DontDestroyOnLoad(go);
				m_instance = go.AddComponent<UISpinner>();
				go.SetActive(false);
			}
			return m_instance;
		}
	}

	public static void Show()
	{
		UISpinner spinner = instance;
		spinner.StopWaiting();
		spinner.gameObject.SetActive(true);
	}

	public static void Hide()
	{
		if (m_instance == null)
		{
			return;
		}
		m_instance.StopWaiting();
		m_instance.gameObject.SetActive(false);
	}

	// hidden once the car's visual has loaded (at once for no car)
	public static void HideOnCarLoaded(RaceCar car)
	{
		if (car == null || car.IsVisualLoaded)
		{
			Hide();
			return;
		}
		UISpinner spinner = instance;
		spinner.gameObject.SetActive(true);
		spinner.StopWaiting();
		spinner.m_waitCoroutine = spinner.StartCoroutine(spinner.WaitForCar(car));
	}

	private IEnumerator WaitForCar(RaceCar car)
	{
		while (car != null && !car.IsVisualLoaded)
		{
			yield return null;
		}
		m_waitCoroutine = null;
		gameObject.SetActive(false);
	}

	private void StopWaiting()
	{
		if (m_waitCoroutine != null)
		{
			StopCoroutine(m_waitCoroutine);
			m_waitCoroutine = null;
		}
	}

	private void Update()
	{
		transform.Rotate(0f, 0f, -TURN_SPEED * Time.unscaledDeltaTime);
	}
}
