using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace TrackLayout.Data
{
	// The tracks' configurations per race mode and their layouts, read from Resources/Tracks at start-up:
	// TrackMetaDB.json lists each track scene with its configurations, its custom (XDS) and network
	// configurations; Layouts/<layout>.json holds a layout.
	public static class TrackMetaDB
	{
		private const string DB_PATH = "Tracks/TrackMetaDB";
		private const string LAYOUTS_PATH = "Tracks/Layouts/";

		[Serializable]
		public class NamedLayout
		{
			public string name = string.Empty;
			public string layout = string.Empty;
		}

		[Serializable]
		public class TrackEntry
		{
			public string scene = string.Empty;
			public bool winterWithIce;
			public List<TrackMetaConfig> configs = new List<TrackMetaConfig>();
			public List<NamedLayout> customConfigs = new List<NamedLayout>();
			public List<NamedLayout> networkConfigs = new List<NamedLayout>();
		}

		[Serializable]
		private class Database
		{
			public List<TrackEntry> tracks = new List<TrackEntry>();
		}

		private static Database m_database = new Database();
		private static readonly Dictionary<string, TrackLayoutData> m_layouts = new Dictionary<string, TrackLayoutData>();

		public static bool isInitialized { get; private set; }

		public static IEnumerator Initialize()
		{
			m_layouts.Clear();
			var text = Resources.Load<TextAsset>(DB_PATH);
			if (text == null)
			{
				GameLog.Print(AlertLevel.Error, "Track", "TrackMetaDB: no " + DB_PATH, null);
				m_database = new Database();
			}
			else
			{
				m_database = JSON.Parse<Database>(text.text, false) ?? new Database();
				foreach (TrackEntry entry in m_database.tracks)
				{
					foreach (TrackMetaConfig config in entry.configs)
					{
						config.scene = entry.scene;
					}
				}
			}
			isInitialized = true;
			GameLog.Print(AlertLevel.Notify, "Track", $"TrackMetaDB: {m_database.tracks.Count} tracks", null);
			yield return null;
		}

		public static TrackEntry GetTrack(string scene)
		{
			return m_database.tracks.Find(t => string.Equals(t.scene, scene, StringComparison.OrdinalIgnoreCase));
		}

		public static bool HaveConfig(string scene, RaceMode mode)
		{
			TrackEntry track = GetTrack(scene);
			return track != null && track.configs.Exists(c => c.raceMode == mode);
		}

		public static List<TrackMetaConfig> GetConfigList(string scene, RaceMode mode)
		{
			TrackEntry track = GetTrack(scene);
			return track == null ? new List<TrackMetaConfig>() : track.configs.FindAll(c => c.raceMode == mode);
		}

		// the configuration for the track's configuration name ("Default", "Reversed"...), else the first of the mode
		public static TrackMetaConfig GetConfig(string scene, string configuration, RaceMode mode)
		{
			List<TrackMetaConfig> configs = GetConfigList(scene, mode);
			TrackMetaConfig config = configs.Find(c => string.Equals(c.configuration, configuration, StringComparison.OrdinalIgnoreCase));
			return config ?? (configs.Count > 0 ? configs[0] : null);
		}

		public static bool IsWinterTrackWithIce(int trackId)
		{
			var model = DI.DependencyInjector.Resolve<DB.BaseModel>();
			DB.Meta.Track track = model != null ? model.GetById<DB.Meta.Track>(trackId) : null;
			if (track == null)
			{
				return false;
			}
			TrackEntry entry = GetTrack(track.scene);
			return entry != null && entry.winterWithIce;
		}

		// a layout by its name, read once
		public static TrackLayoutData GetLayout(string layoutName)
		{
			if (string.IsNullOrEmpty(layoutName))
			{
				return null;
			}
			if (m_layouts.TryGetValue(layoutName, out TrackLayoutData layout) && layout != null)
			{
				return layout;
			}
			var text = Resources.Load<TextAsset>(LAYOUTS_PATH + layoutName);
			if (text == null)
			{
				GameLog.Print(AlertLevel.Error, "Track", "TrackMetaDB: no layout " + layoutName, null);
				return null;
			}
			layout = TrackLayoutData.FromJson(text.text, layoutName);
			if (layout != null)
			{
				m_layouts[layoutName] = layout;
			}
			return layout;
		}
	}
}
