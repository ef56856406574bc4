/*
 * Keeps user-placed free camera positions per track id, keyed by the globals' lastTrackId at the
 * moment of each call. UpdateCameras replaces the stored positions for that track with those of
 * the given view models and saves; GetCameras reads them back.
 */
using System.Collections.Generic;
using DI;
using UnityEngine;

namespace PrefsModels
{
	public class PrefsModelCustomCameras : BasePrefsModel
	{
		public class CameraDescriptor
		{
			public Vector3 position;
		}

		public Dictionary<int, List<CameraDescriptor>> cameras = new Dictionary<int, List<CameraDescriptor>>();

		private GamePrefs m_prefs;

		public PrefsModelCustomCameras()
		{
			// GamePrefs is resolved once here, so it must be registered before this model is
			// created.
			m_prefs = DependencyInjector.Resolve<GamePrefs>();
		}

		public void UpdateCameras(List<FreeCamItemViewModel> list)
		{
			int lastTrackId = m_prefs.globals.lastTrackId;
			// -1 means no track has been recorded: the call is logged and nothing is stored.
			if (lastTrackId == -1)
			{
				GameLog.Print(AlertLevel.Warning, "CustomCameras", "UpdateCameras: Unknown track " + lastTrackId);
				return;
			}
			List<CameraDescriptor> value;
			if (!cameras.TryGetValue(lastTrackId, out value))
			{
				value = new List<CameraDescriptor>();
				cameras.Add(lastTrackId, value);
			}
			// The existing list is cleared and refilled in place, so a list returned earlier by
			// GetCameras sees the new contents.
			value.Clear();
			foreach (FreeCamItemViewModel item in list)
			{
				value.Add(new CameraDescriptor
				{
					position = item.position
				});
			}
			Save();
		}

		public List<CameraDescriptor> GetCameras()
		{
			int lastTrackId = m_prefs.globals.lastTrackId;
			if (lastTrackId == -1)
			{
				GameLog.Print(AlertLevel.Warning, "CustomCameras", "GetCameras: Unknown track " + lastTrackId);
				// Null means either an unknown track or a track with no saved cameras.
				return null;
			}
			List<CameraDescriptor> value;
			if (!cameras.TryGetValue(lastTrackId, out value))
			{
				return null;
			}
			// Returns the stored list itself, so changes the caller makes alter the model's data.
			return value;
		}
	}
}
