/*
 * Shows one on-screen text banner with an optional icon, fades it in, holds it until a deadline in
 * unscaled time, then fades it out and hides it. All state is static, so the first instance to
 * wake becomes the one that the static ShowText, HideText and HideTextWithHash calls drive, and
 * Awake must run before any of them. ShowText sets the deadline and restarts the fade-in; Update
 * advances the fade, starts the reverse fade near the deadline and deactivates the object once the
 * deadline passes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUICommonGodVoice : MonoBehaviour
{
	public Image iconImage;

	private static GUICommonGodVoice m_Instance = null;
	private static CanvasGroup m_group = null;
	private static TextMeshProUGUI m_label = null;

	private static float m_HideTime = 0f;
	private static PhaseTimeController m_AlphaController = new PhaseTimeController(PhaseControllerTimerMode.UnscaledTime, PhaseControllerWorkMode.Once, .3f, true);

	/// <summary>
	/// Callers can keep this hash and later pass it to HideTextWithHash, so the banner is hidden
	/// only if it still shows that same message.
	/// </summary>
	public static int CurrentLabelHash { get { return m_label.text.GetHashCode(); } }

	void Awake()
	{
		if (m_Instance == null)
		{
			m_Instance = this;
			m_group = GetComponent<CanvasGroup>();
			m_label = GetComponentInChildren<TextMeshProUGUI>();
		}
		gameObject.SetActive(false);
	}

	public static void ShowText(string text, float time = 10f, Sprite iconSprite = null, bool silence = false)
	{
		text = UIUtils.ConvertNGUIColorToRich(text);
		if (!silence) GameLog.Print(AlertLevel.Notify, "System", "GodVoice: " + text);

		m_Instance.iconImage.gameObject.SetActive(iconSprite != null);
		if (iconSprite != null)
			m_Instance.iconImage.sprite = iconSprite;
		
		m_label.text = text;
		m_HideTime = Time.unscaledTime + time;
		if (m_AlphaController.IsReversed)
		{
			m_AlphaController.IsReversed = false;
			m_AlphaController.Reset();
			m_AlphaController.Play();
		}
		if (!m_Instance.gameObject.activeSelf)
		{
			m_AlphaController.IsReversed = false;
			m_AlphaController.Reset();
			m_AlphaController.Play();
			m_Instance.gameObject.SetActive(true);
		}
	}

	public static void HideText()
	{
		m_Instance.gameObject.SetActive(false);
	}

	void Update()
	{
		// While the fade runs, its value drives the group alpha. Once the fade is idle and not yet
		// reversed, the fade-out starts when fewer than Length plus 0.1 seconds remain before
		// m_HideTime.
		if (m_AlphaController.IsActive)
		{
			float alpha = m_AlphaController.getLaxitySlideFValue(1f);
			m_group.alpha = alpha;
		}
		else if (!m_AlphaController.IsReversed && Time.unscaledTime > m_HideTime - m_AlphaController.Length - .1f)
		{
			m_AlphaController.IsReversed = true;
			m_AlphaController.Reset();
			m_AlphaController.Play();
		}

		if (Time.unscaledTime > m_HideTime)
		{
			m_AlphaController.Reset();
			gameObject.SetActive(false);
		}
	}

	public static void HideTextWithHash(int labelHash)
	{
		if (m_Instance.gameObject.activeInHierarchy && CurrentLabelHash == labelHash)
		{
			HideText();
		}
	}
}
