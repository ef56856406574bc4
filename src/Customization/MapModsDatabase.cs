/*
 * Builds a static table of custom maps from map.xml files found under a Maps folder next to the
 * application data path. Loading starts once at engine start and also registers console commands
 * for starting a room and listing maps. Instantiate runs as a coroutine and loads each listed
 * model file asynchronously into a new "Map" object. It then adds colliders and road, curb and
 * grass surfaces to each loaded file, and schedules post-race-start work for when a race state
 * becomes active. Track layouts for each map are parsed from JSON files named in its cfg child
 * nodes.
 */
using SimpleXML;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TriLib;
using System.Threading.Tasks;

namespace Customization
{
	public static class MapModsDatabase
	{
		public class CustomMap
		{
			public ulong packageID;
			public string mapName;
			public string basepath;
			public string[] fileNames;
			public TrackLayout.Data.TrackLayoutData defaultConfig = null;

			public List<TrackLayout.Data.TrackLayoutData> configs = new List<TrackLayout.Data.TrackLayoutData>();
		}

		/// <summary>
		/// Keyed by package id. A later map with the same id replaces the earlier one.
		/// </summary>
		public static Dictionary<ulong, CustomMap> database = new Dictionary<ulong, CustomMap>();
		private static AssetLoaderAsync m_asyncLoader = new AssetLoaderAsync();
		static public TrackLayout.Data.TrackLayoutData GetDefaultLayout(ulong id)
		{
			if (MapModsDatabase.database.Count == 0) return null;

			if (!MapModsDatabase.database.TryGetValue(id, out CustomMap info)) return null;

			return info.defaultConfig;
		}
		/// <summary>
		/// Must be driven as a Unity coroutine. It yields one frame at a time while each file's
		/// load task runs.
		/// </summary>
		static public System.Collections.IEnumerator Instantiate(ulong id)
		{
			if (MapModsDatabase.database.Count == 0) yield break;

			if (!MapModsDatabase.database.TryGetValue(id, out CustomMap info)) yield break;

			AssetLoaderOptions assetLoaderOptions = ScriptableObject.CreateInstance<AssetLoaderOptions>();
			assetLoaderOptions.UseCutoutMaterials = false;

			GameObject container = new GameObject("Map");

			foreach (string fileName in info.fileNames)
			{
				GameObject loadedObject = null;
				// The callback stores the loaded object, and the loop below polls the task once
				// per frame until it finishes.
				Task task = m_asyncLoader.LoadFromFile(info.basepath + fileName, assetLoaderOptions, container, (x) => loadedObject = x);
				while (!task.IsCompleted) yield return null;

				DoPostInstantiateJob(info, loadedObject);

				// In race mode the post-start job runs at once. While loading, it waits for the
				// race state to activate. In any other state it never runs.
				if (States.mainCurrent is BaseRaceModeState)
				{
					DoPostRaceStartJob(info, loadedObject);
				}
				else if (States.mainCurrent is LoadRaceState loadState)
				{
					// The handler is declared first so the lambda can refer to itself and
					// unsubscribe after one call.
					Action<BaseState> handler = null;
					handler = s =>
					{
						loadState.onRaceStateActivatedEvent -= handler;
						DoPostRaceStartJob(info, loadedObject);
					};
					loadState.onRaceStateActivatedEvent += handler;
				}
			}
		}

		static void DoPostInstantiateJob(CustomMap info, GameObject obj)
		{
			// This runs once per loaded file, each time passing the map's full config list.
			ConfigurationManager.instance.InitializeCustomConfigs(RaceMode.NetworkFreeride, info.configs);

			// Every renderer gets a MeshCollider. Name matching is a case-insensitive substring
			// test, so a name that matches several keywords gets several Surface components.
			foreach (Renderer renderer in obj.GetComponentsInChildren<Renderer>())
			{
				var pelvalixObj = renderer.gameObject;

				pelvalixObj.AddComponent<MeshCollider>();

				if (pelvalixObj.name.ToLower().Contains("road"))
				{
					var surface = pelvalixObj.AddComponent<PelvaLix.Surface>();
					surface.template = PelvaLix.SurfaceManager.Get("asphalt");
					pelvalixObj.layer = 11;
				}
				if (pelvalixObj.name.ToLower().Contains("curb"))
				{
					var surface = pelvalixObj.AddComponent<PelvaLix.Surface>();
					surface.template = PelvaLix.SurfaceManager.Get("kerb_racetrack");
					pelvalixObj.layer = 11;
				}
				if (pelvalixObj.name.ToLower().Contains("grass"))
				{
					var surface = pelvalixObj.AddComponent<PelvaLix.Surface>();
					surface.template = PelvaLix.SurfaceManager.Get("grass");
					pelvalixObj.layer = 11;
				}
			}
		}

		static void DoPostRaceStartJob(CustomMap info, GameObject obj)
		{
		}

		/// <summary>
		/// Runs when the runtime loads and subscribes a single call to the engine-start event.
		/// </summary>
		[RuntimeInitializeOnLoadMethod]
		private static void Initialize()
		{
			GameEvents.OnGameEngineStart.Subscribe(GameEventFlag.OneCall, e =>
			{
				Load();
			});
		}

		public static void Load()
		{
			LoadLocalExternals();

			GameConsole.SetCmd("net_start", () =>
			{
				// Expects the command word plus one map id. ulong.Parse throws on non-numeric
				// input.
				if (GameConsole.cmdArgs.Length != 2)
				{
					GameConsole.Print("Map ID needed!");
					return;
				}

				ulong id = ulong.Parse(GameConsole.cmdArgs[1]);
				SyncMultiplayer.NetworkController.InstanceGame.CreateRoom(-1, id, "", "-=DEV=-", 0, false, 0, true, "");
			});

			GameConsole.SetCmd("net_maplist", () =>
			{
				foreach (var pair in database)
				{
					GameConsole.Print(pair.Key + " " + pair.Value.mapName);
				}
			});
		}

		private static void LoadLocalExternals()
		{
			// local maps xml load
			DirectoryInfo source = new DirectoryInfo(Application.dataPath + "/../Maps/");
			if (!source.Exists)
			{
				return;
			}

			// Searches every subfolder for files named exactly map.xml.
			FileInfo[] files = source.GetFiles("map.xml", SearchOption.AllDirectories);
			int index = 0;
			foreach (FileInfo f in files)
			{
				StreamReader reader = new StreamReader(f.FullName);

				// A pid.txt beside map.xml supplies a package id. If it is missing or unparsable,
				// pid stays 0.
				var pidPath = f.Directory + Path.DirectorySeparatorChar.ToString() + "pid.txt";
				ulong pid = 0;
				if (File.Exists(pidPath))
				{
					UInt64.TryParse(File.ReadAllText(pidPath), out pid);
				}
				// The running index starts at 1 and becomes the fallback id when neither pid.txt
				// nor the XML provides one.
				AddFromXML(reader.ReadToEnd(), (UInt64)(++index), f.Directory, pid);
			}
		}

		public static void AddFromXML(string data, UInt64 externalBaseId = 0, DirectoryInfo externalPath = null, UInt64 workshopID = 0)
		{
			XMLDoc doc = new XMLDoc(data, false);
			// The folder name becomes the map name. Files default to "map.obj", split on commas.
			// The id comes from the workshop id if it is non-zero, else from the "id" attribute,
			// else from the base id.
			CustomMap map = new CustomMap()
			{
				mapName = externalPath.Name,
				basepath = externalPath + Path.DirectorySeparatorChar.ToString(),
				fileNames = doc.GetAttribDef("files", "map.obj").Split(','),

				packageID = (workshopID == 0) ? doc.GetAttribDef("id", externalBaseId) : workshopID,
			};

			// An "id" attribute of 0 also falls back to the base id.
			if (map.packageID == 0)
			{
				map.packageID = externalBaseId;
			}

			// The map is stored before its configs are parsed, so the layouts added below land on
			// the stored object.
			database[map.packageID] = map;

			foreach (XMLDoc child in doc.childs)
			{
				if (child.nodeName == "cfg")
				{
					string jsonPath = externalPath + Path.DirectorySeparatorChar.ToString() + child.GetAttribDef("json", "");

					// A cfg whose JSON file does not exist is skipped silently.
					if (!File.Exists(jsonPath)) continue;

					string json = File.ReadAllText(jsonPath);

					var track = ScriptableObject.CreateInstance<TrackLayout.Data.TrackLayoutData>();
					// Parse exceptions are swallowed, and the created instance still passes the
					// check below, so a failed parse is added with whatever fields were set.
					try
					{
						JSON.Parse(json, track, false);
					}
					catch { }

					if (track)
					{
						track.name = child.GetAttribDef("name", "Unknown");
						map.configs.Add(track);
						// A layout named "default", in any case, becomes the default config. If
						// several share that name, the last one wins.
						if (track.name.ToLower() == "default")
						{
							map.defaultConfig = track;
						}
					}
				}
			}
		}

		/// <summary>
		/// Прочитать вектор из 3 кординат
		/// </summary>
		/// <returns>Вектор "x y z"</returns>
		static Vector3 ReadVector3Data(XMLDoc node)
		{
			// A missing coordinate attribute reads as 0.
			return new Vector3(
				node.GetAttribDef("x", 0f),
				node.GetAttribDef("y", 0f),
				node.GetAttribDef("z", 0f)
				);
		}
	}
}
