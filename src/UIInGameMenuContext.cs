/*
 * Pause menu shown during a race. OnActivate reads the state stack to set the mode flags the UI
 * binds to, fills the top panel with a room or pause title, and builds the bottom action hints.
 * Button handlers then pop the menu, restart, finish or exit, depending on which race state type
 * is active. Dyno menu mode is detected from the current state's parent. After the menu is popped,
 * the dyno menu context is shown again.
 */
using UnityEngine;
using Binding;
using System.Collections.Generic;
using SyncMultiplayer;
using Binding.Base;
using Context;

[AudioFXBlocker(true)]
public class UIInGameMenuContext : BaseBindingBehaviourTarget
{
	private BaseRaceState m_raceState;
	public readonly BoolProperty isFinishRace = new BoolProperty();
	public readonly BoolProperty isVoteRace = new BoolProperty();
	public readonly BoolProperty isDynoMode = new BoolProperty();
	public readonly BoolProperty isDynoMenuMode = new BoolProperty();
	public readonly BoolProperty isCommonMode = new BoolProperty();
	public readonly BoolProperty isNoRestartMode = new BoolProperty();
	public readonly StringProperty roomPass = new StringProperty();
	public readonly StringProperty exitRace = new StringProperty();

	protected override void OnActivate()
	{
		base.OnActivate();

		var background = owner.Get<UIBackgroundContext>();

		if (background)
			background.Hide();

		m_raceState = States.mainCurrent as BaseRaceState;
		// Freeride and network races get the finish option, which OnEndRaceClick uses to force a
		// finish instead of exiting.
		isFinishRace.value = m_raceState is FreerideRaceModeState || m_raceState is NetworkRaceState;
		exitRace.value = LocalizationKeys.menu_pause_finish_race.Localized();
		isDynoMode.value = m_raceState is DynoRaceModeState;
		isDynoMenuMode.value = States.current.parent is DynoMenuState;
		// Restart is hidden for network, dyno and synced freeride races, except when under the
		// dyno menu. Common mode is true only when neither flag is set.
		isNoRestartMode.value = (m_raceState is NetworkRaceState ||
								m_raceState is DynoRaceModeState ||
								m_raceState is SyncNetFreerideRaceModeState) &&
								!isDynoMenuMode.value;
		isCommonMode.value = !isNoRestartMode.value && !isDynoMenuMode.value;

		if (States.mainCurrent is SyncNetFreerideRaceModeState)
		{
			var multiplayer = NetworkController.InstanceGame;

			if (multiplayer.lastRoomOptions != null)
			{
                isVoteRace.value = (multiplayer.lastRoomOptions.RoomSettings & RoomData.RoomSettingFlags.VOTE_ALLOWED) > 0;
			}
			else
			{
				isVoteRace.value = false;
			}

			if (multiplayer.CurrentRoom != null)
			{
				string name = multiplayer.CurrentRoom.Name;

				// A leading '@' selects the formatted in-room text using the name without that
				// character. When the ChampionshipMode console flag is set, a masked string
				// replaces it.
				if (!string.IsNullOrEmpty(name) && name[0] == '@')
				{
					string mode = "";

					// The championship title is prefixed only when the stored room options carry
					// that flag.
					if (multiplayer.lastRoomOptions != null && (multiplayer.lastRoomOptions.RoomSettings & RoomData.RoomSettingFlags.CHAMPIONSHIP_MODE) > 0)
					{
						mode = LocalizationKeys.top32_menu_title.Localized() + " ";
					}


					ShowTopPanel(ETopPanelState.Title, mode + (GameConsole.Bool["ChampionshipMode"] ? "****" : LocalizationKeys.menu_inroom_pass.LocalizedFormat(name.Substring(1))), null);
				}
				else
				{
					ShowTopPanel(ETopPanelState.Title, LocalizationKeys.network_game_room_name.LocalizedFormat(NetworkController.GetCurrentRoomName()), null);
				}
			}
		}
		else
		{
			isVoteRace.value = false;
			ShowTopPanel(ETopPanelState.Title, LocalizationKeys.menu_pause_title.Localized(), null);
		}

		CreateBottomPanel();
	}

	private void CreateBottomPanel()
	{
		// Action Hints
		var actionHints = new List<ActionHintData>();
		// The Continue hint pops the menu, just as NavCancelBtnB and OnResumeClick do.
		actionHints.Add(new ActionHintData() { hint = LocalizationKeys.nav_hint_continue.Localized(), type = GameInput.ActionType.NavCancelBtnB, action = PopInGameMenuState });
		actionHints.Add(new ActionHintData() { hint = LocalizationKeys.nav_hint_select.Localized(), type = GameInput.ActionType.NavSelectBtnA, action = Selection });
		actionHints.Add(new ActionHintData() { hint = LocalizationKeys.screen_title_settings.Localized(), type = GameInput.ActionType.NavAdditional0BtnX, action = GoToSettings });

		// Hide in dyno-menu
		if (!isDynoMenuMode.value && !isDynoMode.value)
		{
			actionHints.Add(new ActionHintData() { hint = LocalizationKeys.customization_cameras.Localized(), type = GameInput.ActionType.NavAdditional1BtnY, action = GoToCustomizatoinCameras });
			actionHints.Add(new ActionHintData() { hint = LocalizationKeys.free_camera_button.Localized(), type = GameInput.ActionType.NavBtnExpand, action = GoToDroneCamera });
		}

		// Создание меню гит-подсказок
		ShowBottomPanel(actionHints.ToArray(), null);
	}

	private void GoToSettings()
	{
		UISettingsContext.Show(owner);
	}

	private void GoToDroneCamera()
	{
		// The menu is popped before the drone state is shown.
		States.Pop();
		FreeDroneState.Show();
	}

	private void GoToCustomizatoinCameras()
	{
		owner.HideStackAndPush<UICameraCustomizationContext>();
	}

	private void Selection()
	{
		SubmitCurrentSelected();
	}

	public void NavCancelBtnB()
	{
		PopInGameMenuState();
	}

	public void OnResumeClick()
	{
		PopInGameMenuState();
	}

	private void PopInGameMenuState()
	{
		// Pops only when the top state is this menu, so extra calls cannot pop unrelated states.
		if (States.current is InGameMenuState)
		{
			States.Pop();

			if (isDynoMenuMode.value)
			{
				var dynoMenu = States.State<DynoMenuState>();

				if (dynoMenu != null && dynoMenu.context != null)
				{
					dynoMenu.context.SetHidden(false);
				}
			}
		}
	}

	public void SetHidden(bool hidden)
	{
		if (hidden)
		{
			HideBottomPanel();
			m_topPanelContext.gameObject.SetActive(false);
			gameObject.SetActive(false);
		}
		else
		{
			gameObject.SetActive(true);
			m_topPanelContext.gameObject.SetActive(true);
			// Hiding removed the bottom panel, so showing again rebuilds it.
			CreateBottomPanel();
		}
	}

	public void OnPhotoSession()
	{
		OnPhotoSessionClick();
	}

	public void OnRestartClick()
	{
		// Prefers the current main state for restart and analytics. Otherwise it restarts the
		// state captured at activation.
		var raceState = States.mainCurrent as BaseRaceModeState;

		if (raceState)
		{
			PopInGameMenuState();
			raceState.RestartRace();
			AnalyticsService.LogRetryRace(raceState.raceMode);
		}
		else
		{
			PopInGameMenuState();
			m_raceState.RestartRace();
		}
	}

	public void OnPhotoSessionClick()
	{
		HideBottomPanel();
		HideTopPanel();
		owner.HideStackAndPush<UIPhotoModeContext>();
	}

	public void OnVoteClick()
	{
		PopInGameMenuState();
	}

	public void OnEndRaceClick()
	{
		// Dyno: cache the spawn point, then switch to the dyno menu. A race with a finish option
		// pops the menu and forces a finish. Any other race goes to the garage and then forces an
		// exit.
		var dynoMode = m_raceState as DynoRaceModeState;
		if (dynoMode != null)
		{
			dynoMode.CacheSpawnPoint();
			States.Change<DynoMenuState>();
		}
		else if (isFinishRace.value)
		{
			PopInGameMenuState();
			m_raceState.ForceFinishRace();
		}
		else
		{
			States.Change<GarageGUIState>();
			BaseRaceModeState raceState = m_raceState as BaseRaceModeState;
			if (raceState != null)
			{
				raceState.ForceExitRace();
			}
		}
	}

	public void OnExitToTheGarageClick()
	{
		// Under the dyno menu, its exit dialog opens and the dyno spawn point is reset. Inside a
		// dyno race, the race context's dialog opens for the user car. Otherwise this goes to the
		// garage like OnEndRaceClick.
		var dynoMenu = States.current.parent as DynoMenuState;
		if (dynoMenu != null)
		{
			dynoMenu.context.ShowExitDialog(null);
			States.State<DynoRaceModeState>().ResetSpawnPoint();
		}
		else
		{
			var dynoMode = States.current.parent as DynoRaceModeState;
			if (dynoMode != null)
			{
				dynoMode.cachedContext.ShowExitDialog(dynoMode.userCar);
				dynoMode.ResetSpawnPoint();
			}
			else
			{
				States.Change<GarageGUIState>();
				BaseRaceModeState raceState = m_raceState as BaseRaceModeState;
				if (raceState != null)
				{
					raceState.ForceExitRace();
				}
			}
		}
	}

	public void OnTestDriveClick()
	{
		var dynoMenu = States.current.parent as DynoMenuState;
		if (dynoMenu != null)
		{
			// The preview profile is handed to the dyno race state before switching to it. Outside
			// the dyno menu this behaves like ending the race.
			States.State<DynoRaceModeState>().SetPreviewProfile(dynoMenu.context.profileInfoPreview, dynoMenu.context);
			States.Change<DynoRaceModeState>();
		}
		else
		{
			OnEndRaceClick();
		}
	}
}
