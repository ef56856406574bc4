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
		// the room browser shows the background it finds among the state's screens
		contextOwner.Preload<UIBackgroundContext>();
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
