using SyncMultiplayer;
using UnityEngine;

/// <summary>
/// The multiplayer lobby of the PC game: the room browser (UINetworkRoomsContext), entered through
/// NetworkController.TryEnterToMultiplayer. A saved invitation is joined from here; leaving for the garage
/// closes the lobby connection, joining a room keeps it for the race.
/// </summary>
[AddComponentMenu("Scripts/States/MultiplayerPC")]
public class MultiplayerPCState : BaseGameState
{
	public override void OnEnter()
	{
		base.OnEnter();
		// the screens the room browser finds among the state's: its background and the report of a room
		contextOwner.Preload<UIBackgroundContext>();
		contextOwner.Preload<UIReportContext>();
		contextOwner.HideStackAndPush<UINetworkRoomsContext>();
		ChatManager.SetActive(true);
		NetworkController.StartAutoJoin();
	}

	public override void OnExit()
	{
		ChatManager.SetActive(false);
		var game = NetworkController.InstanceGame;
		if (game != null && game.CurrentRoom == null && NetworkController.IsActive)
		{
			NetworkController.LobbyExit();
		}
		base.OnExit();
	}
}
