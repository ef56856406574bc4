using DB.Meta;
using TrackLayout.Data;

namespace DB
{
	// The database's view of the custom (Halloween) event: the tracks that have a layout for the event.
	public static class CustomEventExtension
	{
		public static bool IsCustomEventTrack(this Track track)
		{
			return track != null && track.enabled && !track.hidden && track.configuration == "Default"
				&& TrackMetaDB.HaveConfig(track.scene, RaceMode.HalloweenEvent);
		}

		public static int CountCustomEventTracks(this BaseModel model)
		{
			int count = 0;
			foreach (Track track in model.QueryAll<Track>())
			{
				if (track.IsCustomEventTrack())
				{
					count++;
				}
			}
			return count;
		}
	}
}
