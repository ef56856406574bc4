using UnityEngine;

namespace GameOverlay
{
	// A user as the platform overlay knows them: the local player or a friend.
	public interface IPlayer
	{
		PlayerId id { get; set; }

		Texture2D avatar { get; set; }

		string nickName { get; set; }

		PlayerState state { get; set; }
	}
}
