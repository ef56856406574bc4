// The game's events and what they carry.
public static class GameEvents
{
	public class EventInfo
	{
	}

	public class RaceEndInfo : EventInfo
	{
		public readonly bool isCompleted;
		public BaseRaceModeState.DetailedRaceAward award;

		public RaceEndInfo(bool isCompleted)
		{
			this.isCompleted = isCompleted;
		}
	}

	public class RaceCountDown : EventInfo
	{
		public readonly int countDown;

		public RaceCountDown(int countDown)
		{
			this.countDown = countDown;
		}
	}

	public class DriftPointsInfo : EventInfo
	{
		public readonly float points;
		public readonly float curPoints;

		public DriftPointsInfo(float points, float curPoints)
		{
			this.points = points;
			this.curPoints = curPoints;
		}
	}

	public class DriftExpInfo : EventInfo
	{
		public readonly float expPoints;

		public DriftExpInfo(float expPoints)
		{
			this.expPoints = expPoints;
		}
	}

	public class CupInfo : EventInfo
	{
		public readonly int cupIndex;

		public CupInfo(int cupIndex)
		{
			this.cupIndex = cupIndex;
		}
	}

	public class UGCReadyInfo : EventInfo
	{
		public readonly ulong packageId;

		public UGCReadyInfo(ulong packageId)
		{
			this.packageId = packageId;
		}
	}

	public class OverlayStateInfo : EventInfo
	{
		public readonly bool active;

		public OverlayStateInfo(bool active)
		{
			this.active = active;
		}
	}

	public static GameEvent<EventInfo> OnGameEngineStart = new GameEvent<EventInfo>();
	public static GameEvent<EventInfo> OnGameEngineStop = new GameEvent<EventInfo>();
	public static GameEvent<EventInfo> OnGarageEnter = new GameEvent<EventInfo>();
	public static GameEvent<EventInfo> OnRaceLoaded = new GameEvent<EventInfo>();
	public static GameEvent<RaceEndInfo> OnRaceEnd = new GameEvent<RaceEndInfo>();
	public static GameEvent<RaceCountDown> OnRaceCountDown = new GameEvent<RaceCountDown>();
	public static GameEvent<DriftPointsInfo> OnDriftPointsEarned = new GameEvent<DriftPointsInfo>();
	public static GameEvent<DriftExpInfo> OnDriftExpEarned = new GameEvent<DriftExpInfo>();
	public static GameEvent<CupInfo> OnRaceCupEarned = new GameEvent<CupInfo>();
	public static GameEvent<UGCReadyInfo> OnUGCReady = new GameEvent<UGCReadyInfo>();
	public static GameEvent<OverlayStateInfo> OnOverlayStateChanged = new GameEvent<OverlayStateInfo>();
	public static GameEvent<EventInfo> OnGameSettingsInputUpdate = new GameEvent<EventInfo>();

	public static void GameEngineStart()
	{
		OnGameEngineStart.Invoke(new EventInfo());
	}

	public static void RaceStartCountDown(int seconds)
	{
		OnRaceCountDown.Invoke(new RaceCountDown(seconds));
	}

	public static void DriftPointsEarned(DriftPointsInfo info)
	{
		OnDriftPointsEarned.Invoke(info);
	}

	public static void DriftExpEarned(DriftExpInfo info)
	{
		OnDriftExpEarned.Invoke(info);
	}

	public static void RaceCupEarned(CupInfo info)
	{
		OnRaceCupEarned.Invoke(info);
	}

	public static void UGCReady(ulong packageId)
	{
		OnUGCReady.Invoke(new UGCReadyInfo(packageId));
	}

	public static void OverlayStateChanged(bool active)
	{
		OnOverlayStateChanged.Invoke(new OverlayStateInfo(active));
	}

	public static void GameSettingsInputUpdate()
	{
		OnGameSettingsInputUpdate.Invoke(new EventInfo());
	}
}
