using System;

namespace RaceModeEvents
{
	// What a drift controller tells the race and its HUD: the points a finished drift earned, a failed drift,
	// the combo multiplier going up and a combo penalty.
	public interface IDriftControllerEvents
	{
		event Action<int> earnedPointsEvent;
		event Action driftFailedEvent;
		event Action<float> multiplierIncEvent;
		event Action<float> comboPenaltyEvent;
	}
}
