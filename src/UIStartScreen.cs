/*
 * Shows a start screen prefab on the shared UI canvas and removes it once the game reaches the
 * garage or starts loading a race. StartShowing runs a coroutine through TimeController. The
 * coroutine waits for any running fade to end, subscribes to state activation and instantiates the
 * prefab. Awake then records the new object as the static instance and applies the stored mods
 * report. Activating GarageGUIState triggers a fade-out that runs after the garage race car and
 * the save are ready. Activating LoadRaceState destroys the screen at once. The static m_fading
 * and m_instance fields are shared across all of these steps.
 */
using System;
using System.Collections;
using PelvaLix.UI;
using GameInput;
using TMPro;
using UnityEngine;

public class UIStartScreen : MonoBehaviour
{
	public float durationFade = 2f;

	private static bool m_fading;

	private static UIStartScreen m_instance;

	private static string m_modsReport = string.Empty;

	public TextMeshProUGUI labelStatus;

	public TextMeshProUGUI modList;

	private CanvasGroup m_canvasGroup;

	private Coroutine m_fadeCoroutine;

	public static bool IsShown => m_instance != null;

	public static string modsReport
	{
		set
		{
			m_modsReport = value;
			if (m_instance != null)
			{
				m_instance.SetModListText(m_modsReport);
			}
		}
	}

	public static void StartShowing(GameObject prefabScreen)
	{
		// Proceeds when no screen exists or one is fading out, so a fully shown screen is never
		// duplicated.
		if (!(m_instance != null) || m_fading)
		{
			TimeController.StartNow(InstantiateStartScreenPrefab(prefabScreen));
		}
	}

	private static IEnumerator InstantiateStartScreenPrefab(GameObject prefabScreen)
	{
		if (m_fading)
		{
			// Holds off until the previous screen's FadeScreen clears m_fading.
			yield return new WaitUntil(() => !m_fading);
		}
		Canvas canvas = UICommon.instance.canvas;
		if (canvas != null)
		{
			// The handler is subscribed only when a canvas exists; with no canvas nothing is
			// created or subscribed.
			States.onStateActivate += OnStateAcitvate;
			UnityEngine.Object.Instantiate(prefabScreen, canvas.transform);
		}
	}

	private static void OnStateAcitvate(BaseState state)
	{
		bool flag = state is LoadRaceState;
		// Any other state leaves the handler subscribed, waiting for a later activation.
		if (!flag && !(state is GarageGUIState))
		{
			return;
		}
		// Unsubscribes first so the handler acts only once per shown screen.
		States.onStateActivate -= OnStateAcitvate;
		if (!flag)
		{
			Fade();
			return;
		}
		if (m_instance != null)
		{
			UnityEngine.Object.Destroy(m_instance.gameObject);
		}
	}

	private void Awake()
	{
		m_instance = this;
		m_canvasGroup = GetComponentInChildren<CanvasGroup>();
		SetModListText(m_modsReport);
	}

	private void SetModListText(string text)
	{
		if (!(modList == null))
		{
			modList.text = text;
		}
	}

	private void OnDestroy()
	{
		m_instance = null;
	}

	public static void SetStatusText(string text)
	{
		if (m_instance != null && m_instance.labelStatus != null)
		{
			m_instance.labelStatus.text = text.ToUpper();
		}
	}

	private static void Fade()
	{
		if (m_instance != null)
		{
			m_instance.StartFade();
		}
		else
		{
			Debug.LogWarning("UIStartScreen >>> m_instance is null");
		}
	}

	private void StartFade()
	{
		// A second fade request restarts the fade from full opacity instead of running two
		// coroutines at once.
		if (m_fadeCoroutine != null)
		{
			StopCoroutine(m_fadeCoroutine);
		}
		m_fadeCoroutine = StartCoroutine(FadeScreen());
	}

	private IEnumerator FadeScreen()
	{
		InputManager.LockInput(this);
		m_fading = true;
		yield return null;
		yield return null;
		BaseState current = States.current;
		GarageGUIState garageState = current as GarageGUIState;
		if (garageState != null)
		{
			// Stops waiting when the car is loaded or when the current state is no longer the
			// garage.
			while (!garageState.IsRaceCarLoaded())
			{
				if (!(States.current is GarageGUIState))
				{
					break;
				}
				yield return null;
			}
		}
		if (!StartState.m_saveEnded)
		{
			SetStatusText(LocalizationKeys.Loading.Localized());
			yield return new WaitUntil(() => StartState.m_saveEnded);
		}
		float startTime = Time.time;
		float elapsed = 0f;
		if (m_canvasGroup != null)
		{
			// Example: durationFade 2 and elapsed 0.5 give t 0.25 and alpha 0.75. Without a
			// CanvasGroup the screen is destroyed right after the waits.
			while (elapsed < durationFade)
			{
				elapsed = Time.time - startTime;
				float t = Mathf.Clamp01(elapsed / durationFade);
				m_canvasGroup.alpha = Mathf.Lerp(1f, 0f, t);
				yield return null;
			}
		}
		InputManager.ResetLockInput(this);
		UnityEngine.Object.Destroy(base.gameObject);
		m_fading = false;
		m_fadeCoroutine = null;
	}
}
