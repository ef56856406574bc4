using System;

// The league battles against other players' ghosts: which battle is being loaded or played (a training race,
// a qualification, a battle, its replay, a top replay), the league and its map, the player and the opponent
// with their ratings, and the opponent's ghost. Outside a battle it is in no state.
public class MultiplayerManager
{
	public enum EMultiplayerState
	{
		None,
		TrainingRace,
		QualificationRace,
		BattleRace,
		Replay,
		TopReplay
	}

	[Serializable]
	public class LeagueSettings
	{
		public string mapName = string.Empty;
	}

	[Serializable]
	public class League
	{
		public int id;
		public string name = string.Empty;
		public LeagueSettings clientSettings = new LeagueSettings();
	}

	[Serializable]
	public class UserInfo
	{
		public string nickname = string.Empty;
		public int? elo;
	}

	[Serializable]
	public class OpponentGhost
	{
		public TopReplay.CarData settings = new TopReplay.CarData();
		public GhostData data;
	}

	private TopReplay m_topReplay;
	private OpponentGhost m_opponentGhost;

	public EMultiplayerState currentState { get; private set; } = EMultiplayerState.None;

	public bool isInNetworkRace => currentState != EMultiplayerState.None;

	public League currentLeague { get; private set; } = new League();

	public UserInfo currentUser { get; private set; } = new UserInfo();

	public UserInfo currentOpponent { get; private set; }

	public void Finish()
	{
		currentState = EMultiplayerState.None;
		currentOpponent = null;
		m_opponentGhost = null;
		m_topReplay = null;
	}

	public TopReplay GetCurrentTopReplay()
	{
		return m_topReplay;
	}

	public OpponentGhost GetOpponentGhost()
	{
		return m_opponentGhost;
	}
}
