using UnityEngine;

/// <summary>
/// A popup state over the current one while a scene loads: invitations and auto-joins wait until it is
/// over (NetworkController.CheckIsLoadingState).
/// </summary>
[AddComponentMenu("Scripts/States/LoadScene")]
public class LoadSceneState : BaseGameState
{
	public override bool isPopupState => true;
}
