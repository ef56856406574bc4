using System;
using System.Collections;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using SyncMultiplayer;

/// <summary>
/// Questions about a multiplayer region server: its ping, and its rooms and players as the lobby connected to
/// it sees them. The answers come back on the main thread.
/// </summary>
public static class NetworkRequestsUtils
{
	private const int PING_TIMEOUT_MS = 2000;

	// round trip to the server's host in milliseconds, -1 when it does not answer
	public static void CheckPing(string serverUrl, Action<float> callback)
	{
		if (callback == null)
		{
			return;
		}
		var ping = new Ping();
		Task<PingReply> request;
		try
		{
			request = ping.SendPingAsync(HostOf(serverUrl), PING_TIMEOUT_MS);
		}
		catch (Exception e) when (e is PingException || e is ArgumentException || e is InvalidOperationException)
		{
			ping.Dispose();
			callback(-1f);
			return;
		}

		TimeController.StartNow(WaitForPing(ping, request, callback));
	}

	private static IEnumerator WaitForPing(Ping ping, Task<PingReply> request, Action<float> callback)
	{
		while (!request.IsCompleted)
		{
			yield return null;
		}
		ping.Dispose();
		bool answered = request.Status == TaskStatus.RanToCompletion && request.Result.Status == IPStatus.Success;
		callback(answered ? request.Result.RoundtripTime : -1f);
	}

	// how many rooms the server has and how many players are in them: known for the server of the lobby
	public static void GetRoomsUsersCount(string serverUrl, Action<int, int> callback)
	{
		if (callback == null)
		{
			return;
		}
		var game = NetworkController.InstanceGame;
		if (game == null || !string.Equals(HostOf(serverUrl), HostOf(WebConfigManager.MultiplayerMasterServerUrl), StringComparison.OrdinalIgnoreCase))
		{
			callback(0, 0);
			return;
		}
		var rooms = game.GetUnfilteredRooms();
		int users = 0;
		foreach (var room in rooms)
		{
			if (room?.options != null)
			{
				users += room.options.PlayerCount;
			}
		}
		callback(rooms.Count, users);
	}

	private static string HostOf(string serverUrl)
	{
		Uri uri;
		if (!string.IsNullOrEmpty(serverUrl) && Uri.TryCreate(serverUrl, UriKind.Absolute, out uri) && !string.IsNullOrEmpty(uri.Host))
		{
			return uri.Host;
		}
		return string.IsNullOrEmpty(serverUrl) ? "localhost" : serverUrl;
	}
}
