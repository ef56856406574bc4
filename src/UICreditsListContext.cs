/*
 * Runs an auto-scrolling credits screen: each frame Update moves the scroll view down from a start
 * position of 1.13, and RefreshScroll restarts it once the position leaves a fixed range. Holding
 * Up speeds the scroll to three times forward, and holding Down reverses it at three times speed.
 * Back hides the screen and, from the garage, returns the main menu to settings.
 */
using Binding;
using Binding.Base;
using DG.Tweening;
using GameInput;
using UnityEngine;
using UnityEngine.UI;

[RaycastBlocker(true)]
[GameHotkeyBlocker(true)]
public class UICreditsListContext : BaseBindingBehaviourTarget
{
	private const float START_SCROLL_POSITION = 1.13f;

	private StringProperty m_gitSHA = new StringProperty("");

	[SerializeField]
	private GitInfoAsset m_gitInfoAsset;

	[SerializeField]
	private ScrollRect m_scrollView;

	[SerializeField]
	private float m_speedScroll = 1f;

	private float m_speed;

	private float m_coeff = 1f;

	protected override void OnActivate()
	{
		base.OnActivate();
		RefreshScroll();
		ShowTopPanel(ETopPanelState.Title, LocalizationKeys.credits.Localized());
		ShowBottomPanel(new ActionHintData[1]
		{
			new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_goto_back.Localized(),
				type = ActionType.NavCancelBtnB,
				action = NavCancel
			}
		});
		m_gitSHA.value = m_gitInfoAsset.ShaShort;
	}

	private void Update()
	{
		ProcessHoldNavBtn(ActionType.NavUp);
		ProcessHoldNavBtn(ActionType.NavDown, oppositeDirection: true);
		// Unscaled time is used when the game is slowed or paused, so the credits keep moving.
		float deltaTime = ((!(Time.timeScale < 1f)) ? Time.deltaTime : Time.unscaledDeltaTime);
		m_speed += deltaTime * m_speedScroll * m_coeff;
		// At the default speed of 1, one second of scrolling moves the position from 1.13 to 0.13.
		m_scrollView.verticalNormalizedPosition = 1.13f - m_speed;
		// Scrolling past either end restarts from the top; holding Down pushes the position above
		// 1.16, which also triggers a reset.
		if (m_scrollView.verticalNormalizedPosition < -0.14f || m_scrollView.verticalNormalizedPosition > 1.16f)
		{
			RefreshScroll();
		}
	}

	public void NavCancel()
	{
		Hide();
		if (States.mainCurrent is GarageGUIState garageGUIState)
		{
			UIMainMenuContext mainMenuContext = garageGUIState.contextOwner.Get<UIMainMenuContext>();
			if (mainMenuContext != null)
			{
				mainMenuContext.OnSwitchToSettings();
			}
		}
	}

	private void ProcessHoldNavBtn(ActionType actionType, bool oppositeDirection = false)
	{
		if (InputManager.instance.IsActionPressed(actionType))
		{
			// Pressing sets a ×3 or reversed ×3 multiplier, and releasing restores ×1.
			m_coeff = (oppositeDirection ? (-3f) : 3f);
		}
		if (InputManager.instance.IsActionReleased(actionType))
		{
			m_coeff = 1f;
		}
	}

	private void RefreshScroll()
	{
		m_scrollView.verticalNormalizedPosition = 1.13f;
		m_speed = 0f;
	}
}
