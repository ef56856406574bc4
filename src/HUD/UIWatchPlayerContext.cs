/*
 * Runs spectator mode, where the camera follows another player's car while the local car's control
 * is blocked. On activation it hides the multiplayer buttons, blocks control and listens for
 * camera car switches; on deactivation it undoes all of these and returns the camera and input
 * overlay to the player's own car. WatchPlayer points the camera and overlay at a target and
 * builds its title and, in championship mode, a text block of tyre settings. Left and right
 * hotkeys step through the race stats container set by SetPlayersListData, and any camera switch
 * to a car other than the target closes the screen.
 */
using System.Text;
using UnityEngine;
using PelvaLix;
using Binding;
using Binding.Base;
using DI;
using SyncMultiplayer;

namespace HUD{
	[GameHotkeyBlocker(true)]
	public class UIWatchPlayerContext : BaseBindingBehaviourTarget {
		/// <summary>
		/// Read from the console flag on each access, so it can change while watching.
		/// </summary>
		public bool isChampionshipMode {
			get { return GameConsole.Bool["ChampionshipMode"]; }
		}
		protected override void OnActivate() {
			base.OnActivate();

			ShowMultiplayerButtonsPanel(false);

			var control = PlayerCarControl.instance;
			var camera = CameraSwitch.instance;
			camera.onSwitchCar += OnSwitchCarHandler;
			
			if (control) {
				control.SetBlockControl(true);
				camera.InformChangeCameraView(control.car.pelvaLix, true, false);
			}
		}

		protected override void OnDeactivate() {
			m_title.value = string.Empty;
			owner.Hide<UIRaceHintsContext>();

			var control = PlayerCarControl.instance;
			var camera = CameraSwitch.instance;
			camera.onSwitchCar -= OnSwitchCarHandler;
			// The watched car's floating name is shown again, and the camera is told about the
			// change of view before it returns to the player's own car.
			if (m_target) {
				m_target.SetVisibleUIName(true);
				camera.InformChangeCameraView(m_target.pelvaLix, true, false);
			}

			ActivateLastTargetHead();
			
			if (control) {
				control.SetBlockControl(false);
				camera.SetCar(control.car,true);
				UIInputOverlayContext.instance.SetCar(control.car,true);
			}

			base.OnDeactivate();
			ShowMultiplayerButtonsPanel(true);
		}

		public void SetPlayersListData(RaceStatsPlayersContainer raceStatsPlayers){
			m_raceStatsPlayers = raceStatsPlayers;
		}

		private RaceCar m_target;
		private RaceStatsPlayersContainer m_raceStatsPlayers;
		
		private StringProperty m_title = new StringProperty();
		private StringProperty m_wheelParm = new StringProperty();
		private StringBuilder stringBuffer = new StringBuilder();
		
		/// <summary>
		/// When the new target is the car already watched, nothing happens. Otherwise the
		/// previously watched car's driver head is switched back by ForcedChangeDriverHead(false).
		/// </summary>
		void ActivateLastTargetHead(RaceCar newTarget = null) {
			if (newTarget != null && m_target == newTarget)
				return;

			if (m_target != null && m_target.driverCamSwitchHandler != null) {
				m_target.driverCamSwitchHandler.ForcedChangeDriverHead(false);
			}
		}
		
		/// <summary>
		/// The earlier target is handled before m_target is replaced, because
		/// ActivateLastTargetHead reads the old value.
		/// </summary>
		public void WatchPlayer(RaceCar target, string nickName) {
			ActivateLastTargetHead(target);
			
			m_target = target;
			if (m_target) {
				m_title.value =		nickName.ConvertNGUIColorToRich() + " | " + target.metaInfo.name;
				m_wheelParm.value = string.Empty;
				if (isChampionshipMode) {
					var car = target.GetComponent<Car>();
					if (car != null) {
						if (stringBuffer == null) {
							stringBuffer = new StringBuilder();
						} else {
							stringBuffer.Clear();
						}
						stringBuffer.Append(string
							.Format("Front / Rear rim diameter | {0}in / {1}in", Mathf.Round(car.frontTyreDiscDiam),
								Mathf.Round(car.rearTyreDiscDiam)));
						stringBuffer.Append(string
							.Format("\nFront / Rear tyre width | {0}mm / {1}mm", Mathf.Round(car.frontTyreWidth),
								Mathf.Round(car.rearTyreWidth)));
						stringBuffer.Append(
							string.Format("\nFront / Rear wheel adhesion | {0}% / {1}%", car.frontTyreFrictionMultiplier*100, 
								car.rearTyreFrictionMultiplier*100));
						// The pressure is taken from the front-left and rear-left wheels only. It
						// is rounded and then divided by 1000, so 210000 is shown as 210.
						stringBuffer.Append(
							string.Format("\nFront / Rear tyre pressure | {0}kPa / {1}kPa",
								Mathf.Round(car.GetWheel(WheelIndex.FrontLeft).tyrePressure) / 1000f,
								Mathf.Round(car.GetWheel(WheelIndex.RearLeft).tyrePressure) / 1000f));
						stringBuffer.Append(string
							.Format("\nFront / Rear tyre profile | {0}% / {1}%", Mathf.Round(car.frontTyreProfile),
								Mathf.Round(car.rearTyreProfile)));
						m_wheelParm.value = stringBuffer.ToString();
					}
				}

				CameraSwitch.instance.SetCar(target,true);
				UIInputOverlayContext.instance.SetCar(target,true);
			}
			// While another car is watched, the player's own car also gets
			// ForcedChangeDriverHead(false).
			if (PlayerCarControl.instance.car != m_target) {
				
				var driverCamSwitchHandler = PlayerCarControl.instance.car.driverCamSwitchHandler;
				if (driverCamSwitchHandler != null) {
					driverCamSwitchHandler.ForcedChangeDriverHead(false);
				}
			}
			
			UIRaceHintsContext.ShowHints(owner, new[] {new ActionHintData {
				hint = LocalizationKeys.nav_hint_exit_watch_mode.Localized(),
				type = GameInput.ActionType.NavCancelBtnB,
				action = NavCancelBtnB
			} });
		}

		private void ShowMultiplayerButtonsPanel(bool show) {
			var raceMode = owner.Get<UIRaceNetworkFreerideModeContext>();
			if (raceMode != null && raceMode.isActiveAndEnabled) {
				raceMode.ShowUIHUDMultiplayerButtonsPanel(show);
			}
		}

		/// <summary>
		/// Local players and inactive cars are skipped, so the player can't "watch" themselves.
		/// </summary>
		private void SetAndWatchTarget(UIRaceStatsContext.PlayerStatsItem item) {
			RaceCar targetCar = item.player.userCar;
			if(targetCar != null && targetCar.gameObject.activeSelf) {
				if(item.player.IsLocal) {
					return;
				}
				WatchPlayer(targetCar, item.player.FilteredNickName);
			}
		}
		
		/// <summary>
		/// Any switch to a car other than the current target closes the screen, since the watch
		/// state no longer matches the camera.
		/// </summary>
		private void OnSwitchCarHandler(RaceCar target) {
			if (m_target != target) {
				Hide();
			}
		}

		private void NavCancelBtnB () {
			Hide();
		}

		[GameHotkey(GameInput.ActionType.RaceStats, showOnce: false, useFocus: false)]
		public void ShowStatsPanel() {
			owner.Push<UIRaceStatsContext>();
		}

		[GameHotkey(GameInput.ActionType.NavRight, showOnce: false, useFocus: false)]
		public void ShowNextCar() {
			// Passing true steps forward, while the call without an argument steps back. A null
			// container gives a null item.
			var target = m_raceStatsPlayers?.GetNextTarget(true);
			SetAndWatchTarget(target);
		}

		[GameHotkey(GameInput.ActionType.NavLeft, showOnce: false, useFocus: false)]
		public void ShowPrevCar() {
			var target = m_raceStatsPlayers?.GetNextTarget();
			SetAndWatchTarget(target);
		}
		
		private void FixedUpdate() {
			if (PlayerCarControl.instance) {
				PlayerCarControl.instance.FixedUpdateCameraSwitch();
			}
		}

		/// <summary>
		/// While the race stats panel is open, the container is not updated, which leaves the stats
		/// panel to drive it.
		/// </summary>
		private void Update() {
			var raceStats = owner.Get<UIRaceStatsContext>();
			if(raceStats != null && raceStats.isActiveAndEnabled) {
				return;
			}
			m_raceStatsPlayers?.Update();
		}
	}
}
