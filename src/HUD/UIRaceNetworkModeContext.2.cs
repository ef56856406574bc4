/*
 * Picks and runs the HUD behaviour for a multiplayer subroom by writing flags on a shared
 * UIRaceNetworkModeContext. Create chooses a view class from the subroom's mode. The base
 * constructor hides chat, clears the waiting-opponent flag and hides the starter, and each
 * subclass constructor then sets its own mode flags. Each Update first drives the timer through
 * the base class and then adds mode-specific refreshes. Destroy restores chat and the
 * inclinometer; the tandem views clear their tandem flags before calling it.
 */
using UnityEngine;

namespace HUD
{
	public class SubroomView
	{
		public SyncMultiplayer.SubroomInfo subroom
		{
			get;
			private set;
		}

		public UIRaceNetworkModeContext context
		{
			get;
			private set;
		}

		/// <summary>
		/// Example: a Tandem subroom gets a TandemView. Any mode not listed falls to the plain
		/// SubroomView, which only drives the timer.
		/// </summary>
		public static SubroomView Create(UIRaceNetworkModeContext context, SyncMultiplayer.SubroomInfo subroom)
		{
			return subroom.subroomMode switch
			{
				SyncMultiplayer.SubroomMode.TimeAttack => new TimeAttackView(context, subroom), 
				SyncMultiplayer.SubroomMode.Tandem => new TandemView(context, subroom), 
				SyncMultiplayer.SubroomMode.TandemXDS => new TandemXDSView(context, subroom), 
				SyncMultiplayer.SubroomMode.XDS => new XDSView(context, subroom), 
				SyncMultiplayer.SubroomMode.ClippingDuel => new ClippingDuelView(context, subroom), 
				SyncMultiplayer.SubroomMode.Challenge => new ChallengeView(context, subroom), 
				_ => new SubroomView(context, subroom), 
			};
		}

		/// <summary>
		/// Protected, so views come from Create or a subclass. Subclass constructors run after this
		/// one, so their flag settings win over anything set here.
		/// </summary>
		protected SubroomView(UIRaceNetworkModeContext context, SyncMultiplayer.SubroomInfo subroom)
		{
			this.context = context;
			this.subroom = subroom;
			ChatManager.SetVisible(false);
			context.isWaitingOpponent.value = false;
			context.raceState.HideStarter();
		}

		public virtual void Destroy()
		{
			ChatManager.SetVisible(true);
			context.showInclinometer.value = true;
			context.isWaitingOpponent.value = false;
			context.raceState.HideStarter();
		}

		/// <summary>
		/// Before launch the fixed race time is shown; once Time.unscaledTime reaches launchTime,
		/// the live time is shown. With launchTime 100 and unscaledTime 98, raceTime is shown. At
		/// exactly 100 the comparison is false, so the live time is used.
		/// </summary>
		public virtual void Update()
		{
			if (subroom.launchTime > Time.unscaledTime)
			{
				context.SetTimer(subroom.raceTime);
			}
			else
			{
				context.SetTimer(subroom.GetLiveTime());
			}
		}
	}

	public class TimeAttackView : SubroomView
	{
		public TimeAttackView(UIRaceNetworkModeContext context, SyncMultiplayer.SubroomInfo subroom)
			: base(context, subroom)
		{
			context.isDriftMode.value = false;
			context.showInclinometer.value = false;
		}

		public override void Update()
		{
			base.Update();
			context.RefreshTimeAttack();
			context.UpdateWrongWay();
			context.RefreshPlayerList(subroom);
		}
	}

	public class ClippingDuelView : SubroomView
	{
		public ClippingDuelView(UIRaceNetworkModeContext context, SyncMultiplayer.SubroomInfo subroom)
			: base(context, subroom)
		{
			context.isDriftMode.value = true;
			context.showInclinometer.value = true;
		}

		public override void Update()
		{
			base.Update();
			context.UpdateWrongWay();
			context.RefreshDriftPointAction();
			context.RefreshPlayerList(subroom);
		}
	}

	public class ChallengeView : SubroomView
	{
		public ChallengeView(UIRaceNetworkModeContext context, SyncMultiplayer.SubroomInfo subroom)
			: base(context, subroom)
		{
			context.isDriftMode.value = true;
			context.showInclinometer.value = true;
		}

		public override void Update()
		{
			base.Update();
			context.UpdateWrongWay();
			context.RefreshDriftPointAction();
			context.RefreshPlayerList(subroom);
		}
	}

	public class XDSView : SubroomView
	{
		public XDSView(UIRaceNetworkModeContext context, SyncMultiplayer.SubroomInfo subroom)
			: base(context, subroom)
		{
			// wrongWay is a plain field here and is cleared once, because XDSView's Update never
			// calls UpdateWrongWay.
			context.wrongWay = false;
			context.isDriftMode.value = false;
			context.showInclinometer.value = true;
		}

		public override void Update()
		{
			base.Update();
			context.RefreshPlayerList(subroom);
		}
	}

	public class TandemView : SubroomView
	{
		public TandemView(UIRaceNetworkModeContext context, SyncMultiplayer.SubroomInfo subroom)
			: base(context, subroom)
		{
			context.isTandemMode.value = true;
			context.isTandemChaser.value = false;
			context.showInclinometer.value = false;
		}

		/// <summary>
		/// The tandem flags are cleared before the base Destroy, so tandem HUD state does not
		/// outlive the view.
		/// </summary>
		public override void Destroy()
		{
			context.isTandemMode.value = false;
			context.isTandemChaser.value = false;
			base.Destroy();
		}

		public override void Update()
		{
			base.Update();
			DriftController driftController = context.GetDriftController();
			if (driftController != null)
			{
				// The local player counts as chaser only when three things hold: a tandem leader
				// exists, it is a network car, and the subroom has launched. tandemFactor is
				// written only in that case, so otherwise it keeps its last value.
				context.isTandemChaser.value = driftController.tandemLeader != null && driftController.tandemLeader.isNetworkCar && Time.unscaledTime > subroom.launchTime;
				if (context.isTandemChaser.value)
				{
					// Example: a tandemMultiplier of 3 gives a factor of 0.6.
					context.tandemFactor.value = 0.2f * driftController.tandemMultiplier;
				}
			}
			context.UpdateWrongWay();
			context.SetDriftPoints(context.raceState.currentDriftPoints);
			context.RefreshPairPlayersPoints(subroom);
			// Drift mode and the inclinometer are shown only while not chasing. Drift mode also
			// needs the subroom to be in its Race state.
			context.isDriftMode.value = !context.isTandemChaser.value && subroom.state == SyncMultiplayer.SubroomState.Race;
			context.showInclinometer.value = !context.isTandemChaser.value;
			context.RefreshDriftPointAction();
		}
	}

	public class TandemXDSView : SubroomView
	{
		public TandemXDSView(UIRaceNetworkModeContext context, SyncMultiplayer.SubroomInfo subroom)
			: base(context, subroom)
		{
			context.wrongWay = false;
			context.isTandemMode.value = true;
			context.isDriftMode.value = false;
			context.showInclinometer.value = true;
		}

		public override void Destroy()
		{
			// Only isTandemMode needs clearing, because this view never sets isTandemChaser.
			context.isTandemMode.value = false;
			base.Destroy();
		}

		public override void Update()
		{
			base.Update();
			context.RefreshPairPlayersPoints(subroom);
		}
	}
}
