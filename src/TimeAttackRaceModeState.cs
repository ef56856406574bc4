using UnityEngine;

// A time attack: the laps of the configuration as fast as possible within the time limit. Driving off the
// road or the wrong way adds penalty time while it lasts; the result is the best lap with the penalty,
// judged against the cup norms.
[AddComponentMenu("Scripts/States/TimeAttack")]
public class TimeAttackRaceModeState : BaseRaceModeState
{
	// penalty seconds per second off the road or the wrong way
	private const float PENALTY_RATE = 1f;

	private float m_penaltyTime;
	private bool m_penaltyGrowing;

	public override RaceMode raceMode => RaceMode.TimeAttack;

	public override float? currentPenaltyTime => m_penaltyTime;

	public override bool isPenaltyGrowing => m_penaltyGrowing;

	public override void Reset(bool resetCarPosition, bool resetStatsEvents)
	{
		base.Reset(resetCarPosition, resetStatsEvents);
		m_penaltyTime = 0f;
		m_penaltyGrowing = false;
	}

	protected override float GetResultTime()
	{
		return base.GetResultTime() + m_penaltyTime;
	}

	// a time attack pays for the cup and the time left, not for drift points
	protected override void CalculateAward(ref DetailedRaceAward award)
	{
		award.finishAward = 0f;
		award.raceTimeSpent = GetResultTime();
	}

	protected override void Update()
	{
		base.Update();
		m_penaltyGrowing = false;
		if (!isRaceRunning || isRaceEnded || userCar == null)
		{
			return;
		}
		if (userCar.offRoad || userCar.wrongWay)
		{
			m_penaltyGrowing = true;
			m_penaltyTime += PENALTY_RATE * Time.deltaTime;
		}
	}
}
