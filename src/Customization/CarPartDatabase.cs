/*
 * Builds and queries a static catalogue of car parts, loaded either from XML part definitions
 * (internal resources, override resources and car folders next to the game data) or from a
 * prebuilt CarPartsAsset. AddFromXML turns each XML node into a CarPart whose global id is its
 * native id plus a per-car or per-package offset, turns slot names into integer ids, merges list
 * fields into parts already present and links enable references once all nodes are read. Load runs
 * once: base data, then local external cars, then ApplyRuntime fills the car-to-core map that
 * ParseDisabledCores, EquipDefaults, IsValid and SlotScheme depend on. SlotScheme models one car
 * as slots reached from its core part, where parts take slots, open inner slots with default
 * parts, and disable or exclude others. IsValid, GetCategories and GetParts build or receive such
 * a scheme to check a part set or list equippable parts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameOverlay;
using SimpleXML;
using UnityEngine;
using DI;

namespace Customization
{
	public static class CarPartDatabase
	{
		/// <summary>
		/// Both paths are folder paths under a Resources folder, read with Resources.LoadAll;
		/// override XMLs are read after the base ones, so their nodes merge into parts that already
		/// exist.
		/// </summary>
		public const string PATH = "DB\\Parts\\";
		public const string PATH_OVERRIDES = "DB\\PartsOverrides\\";

		/// <summary>
		/// Matches the literal 1000 that AddFromXML multiplies by: each car id or external package
		/// gets 1000 consecutive global ids, so native ids are expected to stay below 1000.
		/// </summary>
		public const int PER_CAR_SCOPE_SIZE = 1000;

		private static readonly string PartTypeSeatLeft = "interior_seat_left";
		private static readonly string PartTypeSeatRight = "interior_seat_right";
		private static readonly string PartTypeHandbrake = "handbrake";
		private static readonly string PartTypeShifter = "shifter";
		private static readonly string PartTypeSteeringWheel = "steeringwheel";
		private static readonly string ChassisType = "chassis";
		/// <summary>
		/// Part types that ImportLocalXMLToAsset may write to the asset; a part of any other type
		/// is dropped and its id is stripped from the force, include and enable lists of chassis
		/// parts.
		/// </summary>
		private static readonly HashSet<string> AvailablePartTypes = new HashSet<string>
		{
			PartTypeSeatLeft,
			PartTypeSeatRight,
			PartTypeHandbrake,
			PartTypeShifter,
			PartTypeSteeringWheel,
			"wheel",
			"spoiler",
			"winch",
			"tray",
			"clutch",
			"interior",
			"rackframe",
			"hood",
			"volumepreset",
			"split",
			"rack",
			"bonnet",
			"equipment",
			"pauldron",
			"mirror",
			"bumper_rear",
			"bumper_fatset",
			"chassis",
			"kpprb",
			"bumper",
			"helm",
			"hmr",
			"body",
			"engine",
			"tailgate",
			"doormirrors",
			"exhaust",
			"bushing",
			"brakedisc",
			"memento",
			"legacy_chassis",
			"core",
			"beacon",
			"towhook",
			"sponsorship",
		};
		/// <summary>
		/// Ids of parts dropped during asset export, used to prune chassis references to them.
		/// </summary>
		private static List<int> m_badParts = new List<int>();

		/// <summary>
		/// Keyed by global part id (native id plus offset), so parts from different cars or
		/// packages with the same native id do not collide.
		/// </summary>
		public static Dictionary<int, CarPart> database = new Dictionary<int, CarPart>();
		/// <summary>
		/// Keyed by package id; each entry maps native ids back to the registered parts, so
		/// ReplaceExternalID can move a whole package to a new key.
		/// </summary>
		public static Dictionary<ulong, CarPartExternalDatabase> externalDatabases = new Dictionary<ulong, CarPartExternalDatabase>();

		/// <summary>
		/// Parts grouped by type (the XML node name), filled in registration order; GetParts,
		/// GetGroups and GetCarBodies scan these lists instead of the whole database.
		/// </summary>
		private static Dictionary<string, List<CarPart>> m_typeIndex = new Dictionary<string, List<CarPart>>();

		/// <summary>
		/// Set only at the end of Load, after internal and local external parts are registered.
		/// </summary>
		public static bool isReadyForLoadExternals { get; private set; }

		private static int m_slotIDCounter;
		/// <summary>
		/// Slot names to slot ids; ids are handed out from 1 upward by GetSlotID, so 0 is never a
		/// real slot id.
		/// </summary>
		private static Dictionary<string, int> m_slotMap = new Dictionary<string, int>();

		/// <summary>
		/// Car id to the id of that car's "core" part, filled by ApplyRuntime; the core is the root
		/// of every slot tree.
		/// </summary>
		private static Dictionary<int, int> m_carCores = new Dictionary<int, int>();

		private static GamePrefs m_prefs;
		/// <summary>
		/// Lazily built cache for IsCarUnlockedByDLC, reset to null by ClearDatabases.
		/// </summary>
		private static HashSet<int> m_unlockedCarsByDLC;
		private static HashSet<int> m_unlockedCarsByEvent;

		/// <summary>
		/// Ids of the slots named CORE, INTERIOR and CHASSIS; they stay 0 until InitStaticSlots
		/// sees those names, and since real ids start at 1, a 0 here matches no slot.
		/// </summary>
		private static int SLOT_ID_CORE;
		private static int SLOT_ID_INTERIOR;
		private static int SLOT_ID_CHASSIS;

		/// <summary>
		/// Sort rank per category type for GetCategories; types with no entry sort after all ranked
		/// types.
		/// </summary>
		private static Dictionary<string, int> m_categoriesOrder = new Dictionary<string, int>();

		/// <summary>
		/// Rebuilds the part list of the given asset from the XML resources, keeping non-chassis
		/// parts first and chassis parts after them, and copies the slot counter and slot map so
		/// ids read back from the asset match those given out here.
		/// </summary>
		internal static void ImportLocalXMLToAsset(CarPartsAsset carPartsAsset)
		{
			if (Application.isPlaying)
			{
				UnityEngine.Debug.LogError("Export to Asset only in non play mode!");
			}

			// Clearing first means parts, slots and the slot counter start from scratch, so slot
			// ids follow the XML load order alone.
			ClearDatabases();

			LoadInternalAssetXMLs();

			var allParts = database.Values;

			carPartsAsset.partsDB.Clear();

			// First pass: non-chassis parts whose type is outside AvailablePartTypes are skipped
			// and remembered, so the chassis pass can remove links to them.
			foreach (var part in allParts)
			{
				//CARDEV-4695
				if (part.type == ChassisType) continue;

				//CARDEV-4729
				if (!AvailablePartTypes.Contains(part.type))
				{
					m_badParts.Add(part.id);

					continue;
				}

				carPartsAsset.partsDB.Add(part);
			}

			// Second pass adds every chassis part; only when some part was dropped are its force,
			// include and enable lists scanned, backwards so removal does not shift indexes still
			// to be visited.
			foreach (var part in allParts)
			{
				//CARDEV-4695
				if (part.type != ChassisType) continue;

				if (m_badParts.Count > 0)
				{
					for (var i = part.force.Count - 1; i >= 0; i--)
					{
						var item = part.force[i];
						if (m_badParts.Contains(item))
						{
							part.force.Remove(item);
						}
					}

					for (var i = part.include.Count - 1; i >= 0; i--)
					{
						var item = part.include[i];
						if (m_badParts.Contains(item))
						{
							part.include.Remove(item);
						}
					}

					for (var i = part.enable.Count - 1; i >= 0; i--)
					{
						var slotPart = part.enable[i];
						if (m_badParts.Contains(slotPart.partId))
						{
							part.enable.RemoveAt(i);
						}
					}

					carPartsAsset.partsDB.Add(part);
				}
				else
				{
					carPartsAsset.partsDB.Add(part);
				}
			}

			// Prefab names and submodel prefab names are stored in lower case, and command string
			// values get forward slashes instead of backslashes.
			foreach (var part in carPartsAsset.partsDB)
			{
				part.prefab = CheckIgnoreAndToLewer(part.prefab);
				foreach (var submodel in part.submodels)
				{
					submodel.prefab = CheckIgnoreAndToLewer(submodel.prefab);
				}

				if (part.cmds != null)
				{
					foreach (var cmd in part.cmds)
					{
						cmd.valueS = cmd.valueS.Replace('\\', '/');
					}
				}
			}

			// The asset carries the slot numbering so LoadFromAsset can restore the same
			// name-to-id map.
			carPartsAsset.slotIdCounter = m_slotIDCounter;
			carPartsAsset.slotMap.dictionary = m_slotMap;
		}

		/// <summary>
		/// Only lowercases the name; no entry is ignored.
		/// </summary>
		private static string CheckIgnoreAndToLewer(string prefabName)
		{
			return prefabName.ToLower();
		}

		//add/update external data
		public static void ImportExternalData(string path, ulong externalID)
		{
			// A package already present is not read again, so repeated calls with the same id do
			// nothing.
			if (externalDatabases.ContainsKey(externalID)) return;

			UnityEngine.Debug.Log(String.Format("Loading UGC car with id: {0} from path: {1}",externalID,path));

			// The folder must contain car.xml; the folder path plus separator is passed on so
			// "file" attributes resolve to paths inside it, and the id doubles as workshop id so
			// it becomes every part's package id.
			var xml = new StreamReader(path + Path.DirectorySeparatorChar + "car.xml").ReadToEnd();
			AddFromXML(xml, externalID, path + Path.DirectorySeparatorChar, externalID);
			// Turns CORE entries in new parts' disable lists into concrete slots; this uses
			// m_carCores as filled by Load, and parts already processed no longer list CORE.
			ParseDisabledCores(); // call this to update disable list from cores!
		}

		/// <summary>
		/// Moves a package to a new key and stamps the new id on its parts; global part ids are not
		/// changed, and the prefs local-id mapping is moved too, so a later load of the same
		/// package computes the same offset.
		/// </summary>
		public static void ReplaceExternalID(ulong oldID, ulong newID)
		{
			if (externalDatabases.TryGetValue(oldID, out CarPartExternalDatabase database))
			{
				externalDatabases.Remove(oldID);
				externalDatabases.Add(newID, database);

				foreach (var part in database.nativeParts)
				{
					part.Value.packetid = newID;
				}
				m_prefs.workshopInfo.MoveLocalID(oldID, newID);
			}
		}

		/// <summary>
		/// Resets every load-time structure, including prefs and DLC caches, so the next Load or
		/// AddFromXML call starts from an empty catalogue.
		/// </summary>
		private static void ClearDatabases()
		{
			database.Clear();
			externalDatabases.Clear();
			m_typeIndex.Clear();
			m_slotMap.Clear();
			m_slotIDCounter = 0;
			m_carCores.Clear();
			m_prefs = null;
			m_unlockedCarsByDLC = null;
			m_unlockedCarsByEvent = null;
		}

		/// <summary>
		/// On first call, collects the car id of every part whose DLC is installed and not in
		/// m_skipDLCs; later calls only look up that set, so DLCs installed afterwards are not seen
		/// until ClearDatabases.
		/// </summary>
		public static bool IsCarUnlockedByDLC(int carId)
		{
			if (m_unlockedCarsByDLC == null)
			{
				m_unlockedCarsByDLC = new HashSet<int>();

				foreach (var keyValue in database)
				{
					var part = keyValue.Value;
					if (part != null && !SkipAddUnlockedDLC(part.DLCCode) &&
						Overlay.instance.IsDLCInstalled(part.DLCCode))
					{
						m_unlockedCarsByDLC.Add(part.carId);
					}
				}
			}

			return m_unlockedCarsByDLC.Contains(carId);
		}

		/// <summary>
		/// True when the code is one of m_skipDLCs, whose parts never count as unlocking a car.
		/// </summary>
		private static bool SkipAddUnlockedDLC(DLCCode dlcCode)
		{
			return Array.Exists(m_skipDLCs,
				skipDLC => skipDLC == dlcCode);
		}

		/// <summary>
		/// DLC codes that IsCarUnlockedByDLC ignores.
		/// </summary>
		private static DLCCode[] m_skipDLCs =
		{
			DLCCode.Academy, //CARRACING-139
			DLCCode.PitArea,
			DLCCode.MemorialDayEvent,
			DLCCode.RuntimeDLC // mark part for platform specific overrides for China etc.
		};

		/// <summary>
		/// DLC codes for which CheckConsoleAllowedPart returns true.
		/// </summary>
		private static DLCCode[] m_consoleAllowedDLCParts =
		{
			DLCCode.Journey, // USRACING-1
			DLCCode.RedBull // USRACING-401
		};

		/// <summary>
		/// Prefs are resolved first because AddFromXML reads the workshop local-id mapping from
		/// them for any external package.
		/// </summary>
		public static void Load()
		{
			if (m_prefs == null)
			{
				m_prefs = DependencyInjector.Resolve<GamePrefs>();
			}

			// A non-empty database means loading already happened; only the prefs lookup above
			// runs again.
			if (database.Count > 0)
			{
				return;
			}

			if (StaticDictionariesHolder.AssetOnlyMode)
			{
				LoadFromAsset();
			}
			else
			{
				LoadInternalAssetXMLs();
			}

			// Local cars are read after the built-in parts so their package offsets and part
			// merges apply on top of them.
			LoadLocalExternals();
				
			// ApplyRuntime must run before ParseDisabledCores, since the latter finds each car's
			// core through m_carCores, which ApplyRuntime fills.
			ApplyRuntime();
			ParseDisabledCores();

			isReadyForLoadExternals = true;
			// Queued flush of pending content work about 0.1 seconds later, after the catalogue is
			// marked ready.
			TimeController.AddCallback(0.1f, Overlay.instance.UGC.Flush);
		}
		
		

		/// <summary>
		/// Loads the prebuilt asset and registers its parts by id and by type, then restores the
		/// slot numbering and the three named slot ids from the stored map.
		/// </summary>
		private static void LoadFromAsset()
		{
			var carPartsAsset = ResourcesWrapper.Load<CarPartsAsset>("DB/CarPartsAsset", "");
			// Instantiate makes a copy, so changes made to parts at run time, such as prices or
			// DLC codes, do not touch the loaded asset.
			carPartsAsset = UnityEngine.Object.Instantiate<CarPartsAsset>(carPartsAsset);

			foreach (CarPart carPart in carPartsAsset.partsDB)
			{
				database[carPart.id] = carPart;
				GetTypeIndex(carPart.type).Add(carPart);
			}

			m_slotIDCounter = carPartsAsset.slotIdCounter;
			// The stored dictionary itself becomes the live slot map, so slots added later by
			// GetSlotID go into it.
			m_slotMap = carPartsAsset.slotMap.dictionary;

			foreach (var pair in m_slotMap)
			{
				InitStaticSlots(pair.Key, pair.Value);
			}
		}

		/// <summary>
		/// Records the id of the CORE, INTERIOR or CHASSIS slot when such a name appears; any other
		/// name is ignored.
		/// </summary>
		private static void InitStaticSlots(string key, int value)
		{
			switch (key)
			{
				case "CORE": SLOT_ID_CORE = value; break;
				case "INTERIOR": SLOT_ID_INTERIOR = value; break;
				case "CHASSIS": SLOT_ID_CHASSIS = value; break;
			}
		}

		/// <summary>
		/// Maps each car to its core part (for a car with several core parts, the last one seen
		/// wins) and applies prices from the base model to every part.
		/// </summary>
		private static void ApplyRuntime()
		{
			// ApplyPrice
			var model = DependencyInjector.Resolve<DB.BaseModel>();
			foreach (var part in database.Values)
			{
				if (part.type == "core")
				{
					m_carCores[part.carId] = part.id;
				}

				part.ApplyPrice(model);
			}
		}

		/// <summary>
		/// Every text asset in the parts folder is parsed, then every one in the overrides folder,
		/// so override nodes with the same global id merge into the base parts.
		/// </summary>
		private static void LoadInternalAssetXMLs()
		{
			var xmls = Resources.LoadAll<TextAsset>(PATH);
			foreach (var xml in xmls)
			{
				AddFromXML(xml.text);
			}

			// Override files go through the same AddFromXML path; an id already in the database
			// merges list fields rather than replacing the part.
			xmls = Resources.LoadAll<TextAsset>(PATH_OVERRIDES);
			foreach (var xml in xmls)
			{
				AddFromXML(xml.text);
			}
		}

		/// <summary>
		/// Loads every car.xml found in any folder below the Cars folder beside the game data,
		/// giving each one its own fake package id.
		/// </summary>
		private static void LoadLocalExternals()
		{
			if (m_prefs == null)
			{
				m_prefs = DependencyInjector.Resolve<GamePrefs>();
			}

			// A missing Cars folder is not an error; no local cars are loaded.
			DirectoryInfo di = new DirectoryInfo(Application.dataPath + "/../Cars/");
			if (!di.Exists)
			{
				return;
			}

			FileInfo[] fileInfoArray = di.GetFiles("car.xml", SearchOption.AllDirectories);
			var fakeID = -1;
			foreach (FileInfo fileInfo in fileInfoArray)
			{
				StreamReader carPartsData = new StreamReader(fileInfo.FullName);

				// An optional pid.txt beside car.xml gives the workshop id; when missing or not a
				// valid ulong, pid stays 0 and the XML root "id" attribute or the fake id is used
				// instead.
				var pidTxt = fileInfo.Directory + Path.DirectorySeparatorChar.ToString() + "pid.txt";
				ulong pid = 0;
				if (File.Exists(pidTxt))
				{
					ulong.TryParse(File.ReadAllText(pidTxt), out pid);
				}

				UnityEngine.Debug.Log(String.Format("Loading local UGC car from: '{0}', pid: {1}", fileInfo.Directory, pid));

				// fakeID counts down from -2, so the ulong ids are ulong.MaxValue - 1,
				// ulong.MaxValue - 2 and so on, apart from real workshop ids; the UGC event gets
				// this fake id even when pid is used as the package id.
				var ugcId = (ulong) --fakeID;
				AddFromXML(carPartsData.ReadToEnd(), ugcId, fileInfo.Directory + Path.DirectorySeparatorChar.ToString(), pid);
				GameEvents.UGCReady(ugcId);
				CarPartExternalLoader.CleanUp();
			}

			// Every package present at this point, that is all packages this method just loaded,
			// is flagged local, which lets GetGroups list their parts without an installed-content
			// check.
			foreach (var extDB in externalDatabases.Values)
			{
				extDB.isLocal = true;
			}
		}

		/// <summary>
		/// Parses one XML document of parts into the database; each child node is one part whose
		/// type is the node name; global id = native id + offset, where the offset comes from the
		/// root carid or from the package's local id.
		/// </summary>
		public static void AddFromXML(string data, ulong externalBaseId = 0, string externalPath = null, ulong workshopID = 0)
		{
			List<CarPart> internalData = new List<CarPart>();
			XMLDoc doc = new XMLDoc(data, false);

			CarPart carPart;

			var rotationSplitters = new[] {' '};
			var dirtyDisables = new Dictionary<int, string[]>();

			// A root carid sets the default car of every node and the id offset; nodes may still
			// give their own carid.
			var carIdOverride = doc.GetAttribDef("carid", -1);
			// Example: root carid 5 gives offset 5000, so node id 12 becomes part 5012; with no
			// root carid the offset is 0.
			var cycleValue = carIdOverride == -1 ? 0 : carIdOverride * 1000;

			// A nonzero workshopID wins; otherwise the root "id" attribute, defaulting to the
			// passed externalBaseId, picks the package.
			externalBaseId = workshopID == 0 ? (ulong)doc.GetAttribDef("id", externalBaseId) : workshopID;

			// External packages get offset (1000 + localID) * 1000, e.g. local id 3 gives 1003000
			// and node id 12 becomes 1003012, placing them after car-id offsets below 1000000.
			if(externalBaseId != 0)
			{
				var localID = m_prefs.workshopInfo.GetLocalID(externalBaseId);
				cycleValue = (1000 + localID) * 1000;
			}
			

			foreach (var child in doc.childs)
			{
				carPart = new CarPart();
				carPart.type = child.nodeName;
				carPart.packetid = externalBaseId;
				carPart.carId = child.GetAttribDef("carid", carIdOverride);
				// A node without an id attribute keeps CarPart's default id and no native id.
				if (child.attributes.ContainsKey("id"))
				{
					carPart.nativeid = child.GetAttribDef("id", -1);
					carPart.id = carPart.nativeid + cycleValue;
				}

				internalData.Add(carPart);

				carPart.vendor = child.GetAttribDef("vendor", string.Empty).ToLower();
				carPart.description = child.GetAttribDef("description", string.Empty);
				carPart.vinylsNotSupport = child.GetAttribDef("vinylsNotSupport", false);
				carPart.price = child.GetAttribDef("price", 0);
				carPart.overrideEmptyBonnetId = child.GetAttribDef("overrideEmptyBonnetId", -1);

				carPart.prefab = child.GetAttribDef("prefab", "");

				// Only external loads resolve a "file" attribute, which then replaces the prefab
				// with a path inside the package folder and marks the part external.
				if (externalPath != null)
				{
					var file = child.GetAttribDef("file", "");
					if (!string.IsNullOrEmpty(file))
					{
						carPart.external = true;
						carPart.prefab = externalPath + file;
					}

				}

				carPart.group = child.GetAttribDef("group", "");

				// Enable entries are "slot#id" pairs; they are only stored here and linked after
				// all nodes are read, so they may point to parts defined later in the same
				// document.
				var enables = child.GetAttribDef("enable", "").Split(rotationSplitters,
					StringSplitOptions.RemoveEmptyEntries);
				if (enables.Length > 0)
				{
					dirtyDisables[carPart.id] = enables;
				}

				ConvertSlots(child.GetAttribDef("disable", "").Split(rotationSplitters,
					StringSplitOptions.RemoveEmptyEntries), carPart.disable);
				ConvertSlots(child.GetAttribDef("take", "").Split(rotationSplitters,
					StringSplitOptions.RemoveEmptyEntries), carPart.take);

				ConvertParts(child.GetAttribDef("force", "").Split(rotationSplitters,
					StringSplitOptions.RemoveEmptyEntries), carPart.force, cycleValue);
				ConvertParts(child.GetAttribDef("include", "").Split(rotationSplitters,
					StringSplitOptions.RemoveEmptyEntries), carPart.include, cycleValue);
				ConvertParts(child.GetAttribDef("exclude", "").Split(rotationSplitters,
					StringSplitOptions.RemoveEmptyEntries), carPart.exclude, cycleValue);

				carPart.cmds = CarPartCommand.Parse(child);
				carPart.colorOverrides = CarPartColorOverride.Parse(child);

				ReadSubModels(child, carPart.submodels);

				// For an existing id the new node only adds to the stored part: ids and slots not
				// already listed are appended, enables update by slot, commands replace by type
				// and target, and submodels are appended; the new object's scalar fields such as
				// price and prefab are not copied over.
				if (database.ContainsKey(carPart.id))
				{
					//OLD GEN
					var current = database[carPart.id]; // Exist part
					// At this point carPart.enable is still empty, since enables are filled in the
					// final pass, so the enable merge below has no effect here.
					if (carPart?.disable != null)
						if (current?.disable != null)
							MergeIntList(ref carPart.disable, ref current.disable);

					if (carPart?.exclude != null)
						if (current?.exclude != null)
							MergeIntList(ref carPart.exclude, ref current.exclude);

					if (carPart?.force != null)
						if (current?.force != null)
							MergeIntList(ref carPart.force, ref current.force);

					if (carPart?.include != null)
						if (current?.include != null)
							MergeIntList(ref carPart.include, ref current.include);

					if (carPart?.enable != null)
						if (current?.enable != null)
							MergeSlotParts(ref carPart.enable, ref current.enable);

					//Hack to support external models lods
					if (carPart?.submodels != null)
						current?.submodels?.AddRange(carPart.submodels);
					// Commands matching on both type and target replace the stored one; others are
					// appended.
					if (carPart.cmds != null)
						if (current?.cmds != null)
							MergeCMD(ref carPart.cmds, ref current.cmds);
				}
				else
				{
					// Register part
					database[carPart.id] = carPart;
					// External registration runs before the type index add, because it may rename
					// an external chassis to legacy_chassis and the index must use the final type.
					RegisterExternalPart(carPart);
					GetTypeIndex(carPart.type).Add(carPart);
				}

				// The dlc name is matched case-insensitively; an unknown name leaves the code
				// unchanged, and RuntimeDLC is stored as Unknown.
				var dlc = child.GetAttribDef("dlc", "");

				if (!string.IsNullOrEmpty(dlc))
				{
					try
					{
						var enumDLC = (DLCCode) Enum.Parse(typeof(DLCCode), dlc, true);
						carPart.DLCCode = enumDLC;
						if (enumDLC == DLCCode.RuntimeDLC) //CARR-2939 
						{
							carPart.DLCCode = DLCCode.Unknown;
						}
					}
					catch
					{
						//File Broken
					}
				}
			}

			// Final pass: each listed part's enable list is cleared and rebuilt, so for a part
			// that already existed an enable attribute replaces its enables instead of merging.
			foreach (var key in dirtyDisables.Keys)
			{
				CarPart carPart2 = database[key];

				carPart2.enable.Clear();
				foreach (string slotPart in dirtyDisables[key])
				{
					string[] strArray = slotPart.Split('#');
					int destID = -1;
					// The target id gets the same offset as this document; text after '#' that
					// does not parse gives 0, so offset + 0 is looked up, and a missing target is
					// logged and skipped.
					int.TryParse(strArray[1], out destID);
					CarPart partById = INTERNAL_GetPartById(cycleValue + destID);

					if (partById == null)
						GameLog.Print(AlertLevel.FatalError, "System",
							"CarPartDatabase: void node " + carIdOverride + " -> " + destID, null);
					else
						carPart2.enable.Add(new CarPart.SlotPart(GetSlotID(strArray[0]), partById.id));
				}
			}
		}

		/// <summary>
		/// Per slot id: an existing entry gets the incoming part id, a new slot is appended.
		/// </summary>
		private static void MergeSlotParts(ref List<CarPart.SlotPart> from, ref List<CarPart.SlotPart> to)
		{
			foreach (var itemFrom in from)
			{
				var index = to.FindIndex(x => x.slotId == itemFrom.slotId);
				if (index < 0)
				{
					to.Add(itemFrom);
					continue;
				}

				to[index].partId = itemFrom.partId;
			}
		}

		/// <summary>
		/// Appends values from the first list that the second lacks; values already present are
		/// left as they are, so the result is a union.
		/// </summary>
		private static void MergeIntList(ref List<int> from, ref List<int> to)
		{
			foreach (var item in from)
			{
				var index = to.IndexOf(item);
				if (index < 0)
				{
					to.Add(item);
					continue;
				}

				to[index] = item;
			}
		}

		/// <summary>
		/// Matches commands by type and target, replacing a match in place and appending others.
		/// </summary>
		private static void MergeCMD(ref List<CarPartCommand> from, ref List<CarPartCommand> to)
		{
			foreach (var itemFrom in from)
			{
				var index = to.FindIndex(x => (x.type == itemFrom.type && x.target == itemFrom.target));
				if (index < 0)
				{
					to.Add(itemFrom);
					continue;
				}
				to[index] = itemFrom;
			}
		}

		/// <summary>
		/// Reads attributes model0, model1, ... until the first missing or empty one; the submodel
		/// type is the text before the first underscore, lowercased, e.g. "LOD_body" gives "lod",
		/// and a name with no underscore gives an empty type.
		/// </summary>
		private static void ReadSubModels(XMLDoc node, List<CarPart.SubPart> list)
		{
			int index = 0;

			string model;
			string type;
			string[] modelParts;

			var key = "model";
			while (!string.IsNullOrEmpty(model = node.GetAttribDef(key + index++, "")))
			{
				modelParts = model.Split('_');

				if (modelParts.Length > 1)
				{
					type = modelParts[0].ToLower();
				}
				else
				{
					type = "";
				}

				list.Add(new CarPart.SubPart()
				{
					prefab = model,
					type = type
				});
			}
		}

		/// <summary>
		/// Only parts with a package id are tracked by package, keyed by native id so a package can
		/// be walked or moved later.
		/// </summary>
		private static void RegisterExternalPart(CarPart part)
		{
			if (part.packetid == 0)
			{
				return;
			}

			// An external chassis that does not take the CHASSIS slot is filed as legacy_chassis;
			// with no CHASSIS slot known yet the id is 0 and no part takes it.
			if (part.type == "chassis")
			{
				if (!part.take.Contains(SLOT_ID_CHASSIS))
				{
					part.type = "legacy_chassis";
				}
			}

			CarPartExternalDatabase externalDB = null;
			if (!externalDatabases.TryGetValue(part.packetid, out externalDB))
			{
				externalDB = new CarPartExternalDatabase();
				externalDatabases[part.packetid] = externalDB;
			}

			externalDB.nativeParts[part.nativeid] = part;
		}
		
		/// <summary>
		/// A part that disables CORE gets instead every slot its car's core enables, except CHASSIS
		/// and, for non-external parts, INTERIOR; e.g. core enables slots 3, 4 and 7 with CHASSIS =
		/// 7, so an internal part's disable list becomes 3 and 4 in place of CORE.
		/// </summary>
		private static void ParseDisabledCores()
		{
			foreach (var part in database.Values)
			{
				// CORE is removed before expansion, so later runs skip parts already expanded.
				if (part.disable.Contains(SLOT_ID_CORE))
				{
					part.disable.Remove(SLOT_ID_CORE);
					CarPart core = GetPartById(GetCarCoreId(part.carId));
					if (core != null)
					{
						for (var i = 0; i < core.enable.Count; i++)
						{
							part.disable.Add(core.enable[i].slotId);
						}

						// If the car has no core, GetPartById falls back to part 0, so that part's
						// enables are used if it exists.
						part.disable.Remove(SLOT_ID_CHASSIS);

						if (!part.external)
						{
							part.disable.Remove(SLOT_ID_INTERIOR);
						}
					}
				}
			}
		}

		/// <summary>
		/// Slot names become slot ids, new names getting new ids, so each distinct name used
		/// anywhere becomes a slot.
		/// </summary>
		private static void ConvertSlots(string[] source, List<int> dest)
		{
			foreach (var id in source)
			{
				dest.Add(GetSlotID(id));
			}
		}

		/// <summary>
		/// Non-numeric entries are skipped; numeric ones get the document offset, e.g. "12" with
		/// offset 5000 gives 5012.
		/// </summary>
		private static void ConvertParts(string[] source, List<int> dest, int baseId)
		{
			int result = 0;
			foreach (var id in source)
			{
				if (int.TryParse(id, out result))
				{
					dest.Add(result + baseId);
				}
			}
		}

		/// <summary>
		/// Returns the id for a name, or gives it the next counter value, so ids follow first-seen
		/// order starting at 1; names are case-sensitive.
		/// </summary>
		public static int GetSlotID(string name)
		{
			int id;
			if (!m_slotMap.TryGetValue(name, out id))
			{
				id = ++m_slotIDCounter;
				m_slotMap.Add(name, id);
				InitStaticSlots(name, id);
			}

			return id;
		}

		/// <summary>
		/// True when any id in the set resolves (with the part-0 fallback) to a part of the given
		/// type.
		/// </summary>
		private static bool IsContainsType(string type, HashSet<int> parts)
		{
			return parts.Any(itr => GetPartById(itr).type == type);
		}

		/// <summary>
		/// First part of the type whose carId equals the car exactly; generic parts with carId -1
		/// are not picked.
		/// </summary>
		private static CarPart GetTypeByIndexAndCarId(int carId, string type)
		{
			return GetTypeIndex(type).FirstOrDefault(x => x.carId == carId);
		}

		/// <summary>
		/// For each of the five interior types with no part in the set, adds that car's first part
		/// of the type plus everything reachable through enables.
		/// </summary>
		public static void EquipStockInterior(int carId, HashSet<int> parts)
		{
			if (!IsContainsType(PartTypeSeatLeft, parts))
			{
				var item = GetTypeByIndexAndCarId(carId, PartTypeSeatLeft);
				if (item != null)
				{
					EquipStockPart(item, parts);
				}
			}

			if (!IsContainsType(PartTypeSeatRight, parts))
			{
				var item = GetTypeByIndexAndCarId(carId, PartTypeSeatRight);
				if (item != null)
				{
					EquipStockPart(item, parts);
				}
			}

			if (!IsContainsType(PartTypeHandbrake, parts))
			{
				var item = GetTypeByIndexAndCarId(carId, PartTypeHandbrake);
				if (item != null)
				{
					EquipStockPart(item, parts);
				}
			}

			if (!IsContainsType(PartTypeShifter, parts))
			{
				var item = GetTypeByIndexAndCarId(carId, PartTypeShifter);
				if (item != null)
				{
					EquipStockPart(item, parts);
				}
			}

			if (!IsContainsType(PartTypeSteeringWheel, parts))
			{
				var item = GetTypeByIndexAndCarId(carId, PartTypeSteeringWheel);
				if (item != null)
				{
					EquipStockPart(item, parts);
				}
			}
		}

		/// <summary>
		/// Depth-first walk over enable links: the part, each enabled default part and their own
		/// defaults are added to the set.
		/// </summary>
		private static void EquipStockPart(CarPart part, HashSet<int> parts)
		{
			var stack = new Stack<CarPart>();
			stack.Push(part);

			while (stack.Count > 0)
			{
				var current = stack.Pop();
				parts.Add(current.id);

				foreach (var slot in current.enable)
				{
					parts.Add(slot.partId);

					stack.Push(GetPartById(slot.partId));
				}
			}
		}

		/// <summary>
		/// Replaces the set with the car's stock build: the core and every default part reachable
		/// from it through enable links; a car with no core gets an empty set.
		/// </summary>
		public static void EquipDefaults(int carId, HashSet<int> parts)
		{
			
			parts.Clear();

			var core = GetPartById(GetCarCoreId(carId));
			if (core == null)
			{
				return;
			}

			var stack = new Stack<CarPart>();
			stack.Push(core);
			
			while (stack.Count > 0)
			{
				var current = stack.Pop();
				parts.Add(current.id);

				foreach (var slot in current.enable)
				{
					parts.Add(slot.partId);

					stack.Push(GetPartById(slot.partId));
				}
			}

			
		}

		/// <summary>
		/// Returns -1 for a car without a core part; GetPartById(-1) then falls back to part 0.
		/// </summary>
		private static int GetCarCoreId(int carid)
		{
			int result;
			if (!m_carCores.TryGetValue(carid, out result))
			{
				return -1;
			}
			return result;
		}

		/// <summary>
		/// Checks that a part set forms a consistent car: enabled slots are filled, disabled slots
		/// stay empty, every part is for this car, reachable from the core and held in a slot it
		/// takes; the core id is added to the set before checking.
		/// </summary>
		public static bool IsValid(int carId, HashSet<int> parts, bool fixPartsSet = false)
		{
			// Empty set is valid, because it will be fixed later to default
			if (parts.Count == 0)
			{
				return true;
			}

			// Collects the id of the core and of each part in an enabled slot; comparing it with
			// the input shows extra or missing parts.
			var testData = new HashSet<int>();

			// Core must have in list
			var coreId = GetCarCoreId(carId);
			if (coreId == -1)
			{
				return true;
			}

			testData.Add(coreId);
			// The caller's set is changed here, so the core id remains in it even when the check
			// returns false.
			parts.Add(coreId);

			// Prepare model
			var scheme = new SlotScheme(carId, parts);

			// All disables must be empty
			foreach (var keyval in scheme.slotMap)
			{
				// Only enabled slots are checked; each must hold a part, and every slot that part
				// disables must exist in the scheme and be disabled.
				var slotInfo = keyval.Value;
				if (!slotInfo.enabled)
				{
					continue;
				}

				// All enabled slots must has a part
				if (slotInfo.value == null)
				{
					return false;
				}

				// Found any disables part
				SlotInfo concurencySlot;
				foreach (var slotId in slotInfo.value.disable)
				{
					if (!scheme.slotMap.TryGetValue(slotId, out concurencySlot))
					{
						return false;
					}

					if (concurencySlot.enabled)
					{
						// Slot is not empty, validation failed
						return false;
					}
				}
			}

			// Push to live state all connected parts
			scheme.FlushStates();
			// BuildLiveStates only ever sets isAlive to true, so the FlushStates call just above
			// must run first or stale flags from the constructor would remain.
			scheme.BuildLiveStates();

			// Live check
			foreach (var keyval in scheme.slotMap)
			{
				var slotInfo = keyval.Value;
				var part = slotInfo.value;
				if (!slotInfo.enabled)
				{
					continue;
				}

				// Each enabled slot's part is counted even when not live; the take check below
				// then rejects parts not held in a live slot.
				testData.Add(part.id);

				// Check if part from wrong car
				if (part.carId != -1 && part.carId != carId)
				{
					return false;
				}

				// One of takes must use this part
				var found = false;
				// At least one slot the part takes must be live and hold this exact part; a take
				// slot missing from the scheme fails the whole check.
				foreach (var slotId in part.take)
				{
					SlotInfo concurencySlot;
					if (!scheme.slotMap.TryGetValue(slotId, out concurencySlot))
					{
						return false;
					}

					if (concurencySlot.isAlive && concurencySlot.value == part)
					{
						found = true;
						break;
					}
				}

				if (!found)
				{
					return false;
				}
			}

			// All parts must be live
			if (parts.Count != testData.Count)
			{
				// When fixPartsSet is true, a set that is a proper subset of the collected ids
				// gets the missing ones, and a proper superset loses the extra ones; e.g. {core,
				// 10, 11} with collected {core, 10} becomes {core, 10}; sets that differ both ways
				// are invalid.
				if (fixPartsSet)
				{
					//try fix parts
					if (parts.IsProperSubsetOf(testData))
					{
						parts.UnionWith(testData);
					}
					else
					{
						if (testData.IsProperSubsetOf(parts))
						{
							parts.IntersectWith(testData);
						}
						else
						{
							return false;
						}
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				// Equal sizes still need equal contents, so each collected id must be present.
				foreach (var partId in testData)
				{
					if (!parts.Contains(partId))
					{
						return false;
					}
				}
			}

			// SUCCESS
			return true;
		}

		/// <summary>
		/// Turns ids into parts without the part-0 fallback; unknown ids are dropped unless
		/// keepNull is set, when they become null entries at the same positions.
		/// </summary>
		public static List<CarPart> ConvertToPartList(IEnumerable<int> parts, bool keepNull = false)
		{
			var list = new List<CarPart>();
			if (parts == null)
			{
				return list;
			}

			foreach (var partId in parts)
			{
				var part = INTERNAL_GetPartById(partId);
				if (keepNull || part != null)
				{
					list.Add(part);
				}
			}

			return list;
		}

		/// <summary>
		/// Lists types that have at least two equippable parts for the scheme: a type is added when
		/// its second equippable part is found, so a type with one option is left out.
		/// </summary>
		public static List<string> GetCategories(SlotScheme scheme)
		{
			var list = new List<string>();

			HashSet<string> availableTypes = new HashSet<string>();
			foreach (var keyval in m_typeIndex)
			{
				foreach (var item in keyval.Value)
				{
					if (CanPartBeEquiped(scheme, item))
					{
						if (availableTypes.Contains(keyval.Key))
						{
							list.Add(keyval.Key);
							break;
						}

						availableTypes.Add(keyval.Key);
					}
				}
			}

			// Ranked types first by rank, unranked ones (rank int.MaxValue) after them, ties by
			// ordinal-free string CompareTo order.
			list.Sort((string lhs, string rhs) =>
			{
				if (!m_categoriesOrder.TryGetValue(lhs, out int ilhs))
				{
					ilhs = int.MaxValue;
				}

				if (!m_categoriesOrder.TryGetValue(rhs, out int irhs))
				{
					irhs = int.MaxValue;
				}

				if (ilhs == irhs)
				{
					return lhs.CompareTo(rhs);
				}

				return ilhs.CompareTo(irhs);
			});

			return list;
		}

		/// <summary>
		/// Distinct group names of a type for the car, counting built-in parts, local packages and
		/// installed content only; the list order is not defined.
		/// </summary>
		public static List<string> GetGroups(int carId, string type)
		{
			HashSet<string> listTemp = new HashSet<string>();

			foreach (var item in GetTypeIndex(type))
			{
				// packetid is unsigned, so "<= 0" means built-in parts with package id 0.
				if (item.packetid <= 0 ||
					externalDatabases[item.packetid].isLocal ||
					Overlay.instance.IsContentInstalled(item.packetid))
				{
					if (item.carId == -1 || item.carId == carId)
					{
						listTemp.Add(item.@group);
					}
				}
			}

			return new List<string>(listTemp);
		}

		/// <summary>
		/// Parts of one type and group that the scheme allows, or all of them when forceAdd is set.
		/// </summary>
		public static List<CarPart> GetParts(SlotScheme scheme, string type, string group, bool forceAdd = false)
		{
			var list = new List<CarPart>();

			foreach (var item in GetTypeIndex(type))
			{
				if (item.group == @group &&
					(CanPartBeEquiped(scheme, item) || forceAdd))
				{
					// Runs on each listed part and may change its DLC code in the shared database.
					ApplyRuntimeDLC(item);
					list.Add(item);
				}
			}

			// For chassis, the first matching part in index order stays first; the rest are sorted
			// with DLC parts before non-DLC ones, DLC parts by id.
			if (list.Count > 0 && type == ChassisType)
			{
				var core = list[0];
				// List.Sort is not stable, so the relative order of non-DLC parts, which compare
				// equal, is not kept.
				list.Sort((CarPart lhs, CarPart rhs) =>
				{
					//CARDEV-5008
					if (lhs.DLCCode == DLCCode.Unknown && rhs.DLCCode == DLCCode.Unknown)
					{
						return 0;
					}
					if (lhs.DLCCode == DLCCode.Unknown && rhs.DLCCode != DLCCode.Unknown)
					{
						return 1;
					}
					if (lhs.DLCCode != DLCCode.Unknown && rhs.DLCCode == DLCCode.Unknown)
					{
						return -1;
					}
					return (lhs.id.CompareTo(rhs.id));
				});

				list.Remove(core);
				list.Insert(0, core);
			}

			return list;
		}

		/// <summary>
		/// For two fixed car ids, when the prefs flag isOldCarsRestored is set, the part's DLC code
		/// becomes RuntimeDLC; the change stays on the shared part.
		/// </summary>
		private static void ApplyRuntimeDLC(CarPart part)
		{
			if (part.carId == 22 || part.carId == 17)
			{
				if (m_prefs.locks.isOldCarsRestored)
				{
					part.DLCCode = DLCCode.RuntimeDLC;
				}
			}
		}

		/// <summary>
		/// Unknown ids fall back to part 0, which is null only if no part 0 exists; callers that
		/// need to tell a missing id apart use INTERNAL_GetPartById.
		/// </summary>
		public static CarPart GetPartById(int id)
		{
			CarPart val = INTERNAL_GetPartById(id);
			if (val == null)
			{
				val = INTERNAL_GetPartById(0);
			}

			return val;
		}

		/// <summary>
		/// Returns null for an unknown id.
		/// </summary>
		public static CarPart INTERNAL_GetPartById(int id)
		{
			CarPart val;
			database.TryGetValue(id, out val);
			return val;
		}

		/// <summary>
		/// Creates and stores an empty list on first use, so the returned list is the live index
		/// and adding to it registers the part.
		/// </summary>
		private static List<CarPart> GetTypeIndex(string type)
		{
			List<CarPart> parts;
			if (!m_typeIndex.TryGetValue(type, out parts))
			{
				parts = new List<CarPart>();
				m_typeIndex.Add(type, parts);
			}

			return parts;
		}

		/// <summary>
		/// Reused buffer returned by GetCarBodies; each call overwrites it.
		/// </summary>
		private static List<CarPart> m_carBodyList = new List<CarPart>();

		/// <summary>
		/// True once a second non-DLC chassis for the car is found; chassis with carId -1 do not
		/// count.
		/// </summary>
		public static bool IsCarHaveBodies(int carId)
		{
			bool result = false;

			if (m_typeIndex.TryGetValue("chassis", out List<CarPart> bodies))
			{
				int count = 0;
				foreach (var body in bodies)
				{
					if (body.DLCCode == DLCCode.Unknown && body.carId == carId)
					{
						count++;
					}

					if (count > 1)
					{
						return true;
					}
				}
			}

			return result;
		}

		/// <summary>
		///     Returns list referense. Do not change it!
		/// </summary>
		public static List<CarPart> GetCarBodies(int carId)
		{
			// Clearing the shared list means a reference from an earlier call now holds this car's
			// bodies.
			m_carBodyList.Clear();

			if (m_typeIndex.TryGetValue(ChassisType, out List<CarPart> bodies))
			{
				for (var i = 0; i < bodies.Count; i++)
				{
					var body = bodies[i];
					if (body.carId == carId)
					{
						m_carBodyList.Add(body);
					}
				}
			}

			return m_carBodyList;
		}

		/// <summary>
		/// Linear check of the code against m_consoleAllowedDLCParts.
		/// </summary>
		private static bool CheckConsoleAllowedPart(DLCCode dLCCode)
		{
			foreach (var code in m_consoleAllowedDLCParts)
			{
				if (code == dLCCode)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Decides whether a part may be offered for the scheme's car: car match, DLC availability,
		/// no exclusion of an equipped part, then slot fit.
		/// </summary>
		private static bool CanPartBeEquiped(SlotScheme scheme, CarPart part)
		{
			if (part.carId != -1 && part.carId != scheme.hostCarId)
			{
				return false;
			}

			// A DLC part is hidden when the overlay gives no name for its DLC, with
			// SouthAmericaStyle as the one exception.
			if (part.DLCCode != DLCCode.Unknown &&
				string.IsNullOrEmpty(Overlay.instance.GetDLCName(part.DLCCode)) &&
				part.DLCCode != DLCCode.SouthAmericaStyle)
			{
				return false;
			}

			// Rejects the part if it excludes the part in any enabled slot.
			foreach (var keyval in scheme.slotMap)
			{
				if (keyval.Value.enabled && keyval.Value.value != null)
				{
					if (part.exclude.Contains(keyval.Value.value.id))
					{
						return false;
					}
				}
			}

			// If no take, all parts is fit to slots
			if (part.take.Count == 0)
			{
				return true;
			}

			// While the stock chassis is equipped (blocked), only chassis parts can be offered;
			// with no base list, fit means an enabled take slot, otherwise chassis parts always
			// fit and others must be in the base list.
			if (scheme.blocked == false || part.type == "chassis")
			{
				// Just for fallback
				if (scheme.baseList.Count == 0)
				{
					foreach (var slotId in part.take)
					{
						SlotInfo slotInfo;
						if (scheme.slotMap.TryGetValue(slotId, out slotInfo) && slotInfo.enabled)
						{
							return true;
						}
					}
				}
				else
				{
					// Use baseList
					return ((part.type == "chassis") || scheme.baseList.Contains(part.id));
				}
			}

			return false;
		}

		/// <summary>
		/// One slot's state in a scheme; a new slot starts enabled with no part and not live.
		/// </summary>
		public class SlotInfo
		{
			public bool enabled = true;
			public CarPart defaultValue;
			public CarPart value;
			public bool isAlive;
		}

		/// <summary>
		/// One car's slot graph: each slot holds a part and a default, parts in enabled slots open,
		/// disable and exclude other slots and parts, and blocked marks the stock chassis state.
		/// </summary>
		public class SlotScheme
		{
			public CarPart hostCore { get; private set; }
			public int hostCarId { get; private set; }

			/// <summary>
			/// Part ids allowed by the core's includes and by the includes of the part in the
			/// CHASSIS slot.
			/// </summary>
			public HashSet<int> baseList = new HashSet<int>();
			/// <summary>
			/// Ids excluded by parts whose slots are activated; entries are removed again when
			/// those slots are deactivated.
			/// </summary>
			public HashSet<int> blackList = new HashSet<int>();
			public Dictionary<int, SlotInfo> slotMap = new Dictionary<int, SlotInfo>();
			public bool blocked;

			/// <summary>
			/// Builds the scheme from a part set: the core is added if missing, slot defaults come
			/// from each part's enables, and each part is placed in the slots it takes.
			/// </summary>
			public SlotScheme(int carId, IEnumerable<int> parts)
			{
				hostCore = null;
				hostCarId = carId;
				// Unknown ids are dropped here, so they never reach a slot.
				var list = ConvertToPartList(parts, false);

				var coreId = GetCarCoreId(hostCarId);

				if (coreId != -1)
				{
					hostCore = GetPartById(coreId);
					if (!list.Contains(hostCore))
					{
						list.Add(hostCore);
					}

					// Core includes seed the base list, and CanPartBeEquiped checks non-chassis
					// parts against it.
					foreach (var include in hostCore.include)
					{
						baseList.Add(include);
					}
				}

				// init slots first
				foreach (var part in list)
				{
					// default enables
					foreach (var slotPart in part.enable)
					{
						SetSlotDefault(slotPart.slotId, GetPartById(slotPart.partId));
					}

					// activate
					foreach (var slotId in part.take)
					{
						ActivateSlot(slotId, part, null);
					}
				}

				// deactivate disabled
				foreach (var keyval in slotMap)
				{
					// A slot with no default part (opened only by a take) is switched off along
					// with the slots its part opens.
					if (keyval.Value.defaultValue == null)
					{
						DeactivateSlot(keyval.Key); // deactivate inner enables too
					}
				}

				// some parts do this in default state
				foreach (var part in list)
				{
					foreach (var disableSlotId in part.disable)
					{
						DeactivateSlot(disableSlotId);
					}
				}

				// Must run last, after the chassis slot reached its final value.
				CheckLock();
			}

			/// <summary>
			/// Blocked is true only when the CHASSIS slot holds exactly the chassis the core
			/// enables by default; no core, no CHASSIS slot or an empty one leaves it false.
			/// </summary>
			public void CheckLock()
			{
				blocked = false;

				if (hostCore == null)
				{
					return;
				}

				SlotInfo chassisSlot = null;
				if (!slotMap.TryGetValue(SLOT_ID_CHASSIS, out chassisSlot))
				{
					return;
				}

				if (chassisSlot.value == null)
				{
					return;
				}

				// Finds which of the core's enable entries targets the CHASSIS slot to get the
				// stock chassis.
				int hostCoreChassisIndex = hostCore.enable.FindIndex(slot => slot.slotId == SLOT_ID_CHASSIS);

				if (hostCoreChassisIndex != -1)
				{
					CarPart chassisPart = GetPartById(hostCore.enable[hostCoreChassisIndex].partId);
					if (chassisPart != null)
					{
						blocked = chassisPart == chassisSlot.value;
					}
				}
			}

			/// <summary>
			/// Places a part in each enabled slot it takes, then recomputes liveness, applies
			/// disables and equips force parts; reqursionGuard is shared by reference, so one
			/// public call allows at most 10 passes through this body, e.g. 10 → 0 after ten nested
			/// equips.
			/// </summary>
			private void Equip(CarPart part, bool ignoreForceParts, ref int reqursionGuard)
			{
				if (part == null)
				{
					return;
				}

				// The guard is decremented before the check succeeds, so the eleventh nested call
				// gives up.
				if (reqursionGuard-- <= 0)
				{
					Debug.LogWarning($"Equip CarPart {part.nativeid} failed. Recursion detected!");
					return;
				}

				// Any equipped part that excludes this one is swapped out first, which may equip
				// other parts and use up guard budget.
				CheckAndReleasePartFromBlackList(part, ref reqursionGuard);

				// activate slots
				foreach (var slotId in part.take)
				{
					// Takes pointing at slots absent from the scheme or disabled are skipped, so a
					// part only goes into slots already present and open.
					var slot = GetSlot(slotId);
					if (slot == null || !slot.enabled)
					{
						continue;
					}

					// The old occupant's inner slots and side effects are undone before the slot
					// is reassigned.
					if (slot.value != null)
					{
						// deactivate slot and inner slots 
						DismountPart(slot.value);
					}

					// activate slot and enable inner slots with defaut parts
					ActivateSlot(slotId, part, null);
				}

				// check lives
				FlushStates();
				// Liveness is rebuilt from the core, after flushing, so slots cut off by the new
				// part read as not live.
				BuildLiveStates();

				// override parts deactivations
				foreach (var keyval in slotMap)
				{
					// Disables from live parts win over earlier activation, and every slot not
					// live is switched off, so leftovers from the old part stop counting.
					if (keyval.Value.isAlive && keyval.Value.enabled)
					{
						if (keyval.Value.value != null && keyval.Value.value.disable != null)
						{
							foreach (var slotId in keyval.Value.value.disable)
							{
								var destSlot = GetSlot(slotId);
								if (destSlot != null)
								{
									destSlot.enabled = false;
								}
							}
						}
					}
					else
					{
						// disable not connected parts, exlude force parts from dismounting CARRACING-205
						keyval.Value.enabled = false;
					}
				}

				// Force parts are equipped with their own force lists too, all drawing on the same
				// guard counter.
				if (!ignoreForceParts)
				{
					foreach (var forcePartId in part.force)
					{
						Equip(GetPartById(forcePartId), false, ref reqursionGuard);
					}
				}

				// After swaps, blacklisted parts are replaced and the lock flag is recomputed for
				// the final chassis.
				CleanUpBlackList();
				CheckLock();
			}

			/// <summary>
			/// Entry point with a fresh guard of 10; unknown ids resolve through GetPartById's
			/// fallback to part 0.
			/// </summary>
			public void Equip(int partId, bool ignoreForceParts = false)
			{
				int guardCount = 10; //MAX RECURSION GUARD!
				Equip(GetPartById(partId), ignoreForceParts, ref guardCount);
			}

			/// <summary>
			/// If an equipped part excludes the incoming one, the equipped part is swapped out:
			/// first by an include of the incoming part with the same type, otherwise by base-list
			/// parts of that type that do not exclude it.
			/// </summary>
			private void CheckAndReleasePartFromBlackList(CarPart part, ref int reqursionGuard)
			{

				if (blackList.Count > 0)
				{

					// Snapshots with ToList are taken because the nested Equip calls add slots and
					// change the base list.
					foreach (var currentPartData in slotMap.ToList())
					{
						if (currentPartData.Value.enabled && currentPartData.Value.value != null)
						{
							var currentPart = currentPartData.Value.value;
							if (currentPartData.Value.value.exclude.Contains(part.id))
							{
								//Try take exist included part for wich slot
								if (part.include.Count > 0)
								{
									foreach (var includePart in part.include)
									{
										var includePartObject = GetPartById(includePart);
										if (includePartObject.type == currentPart.type)
										{
											Equip(includePartObject, false, ref reqursionGuard);
											break;
										}

									}
								}
								else
								{
									// Every matching base-list part is equipped in turn, so the
									// last one that fits ends up in the slot.
									foreach (var baseListPart in baseList.ToList())
									{
										var partObject = GetPartById(baseListPart);
										if (partObject.type == currentPart.type && !partObject.exclude.Contains(part.id))
										{
											Equip(partObject, false, ref reqursionGuard);
										}
									}
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// Replaces each blacklisted part in an enabled slot with the slot default, or if that
			/// default is also blacklisted, with the first base-list part of the same type that is
			/// not.
			/// </summary>
			public void CleanUpBlackList()
			{
				if (blackList.Count > 0)
				{
					foreach (var currentPartData in slotMap.ToList())
					{
						if (currentPartData.Value.enabled && currentPartData.Value.value != null &&
							blackList.Contains(currentPartData.Value.value.id))
						{
							// This path uses the public Equip, which starts a fresh guard of 10.
							if (currentPartData.Value.defaultValue != null &&
								!blackList.Contains(currentPartData.Value.defaultValue.id))
							{
								Equip(currentPartData.Value.defaultValue.id, false);
							}
							else
							{
								foreach (var baseListPart in baseList)
								{
									var partObject = GetPartById(baseListPart);
									if (currentPartData.Value.value.type == partObject.type &&
										!blackList.Contains(baseListPart))
									{
										var count = 10;
										Equip(partObject, false, ref count);
										break;
									}
								}
							}
						}
					}

				}
			}

			/// <summary>
			/// Clears every live flag; BuildLiveStates must follow to set them again.
			/// </summary>
			public void FlushStates()
			{
				foreach (var val in slotMap.Values)
				{
					val.isAlive = false;
				}
			}

			/// <summary>
			/// Depth-first walk from the core's enabled slots: an enabled slot becomes live, and
			/// the slots its part enables are visited next; disabled slots stop the walk.
			/// </summary>
			public void BuildLiveStates()
			{
				SlotInfo slot;
				var queue = new Stack<int>(
					GetPartById(GetCarCoreId(hostCarId)).enable.ConvertAll<int>(e => e.slotId)
					);

				while (queue.Count > 0)
				{
					var next = queue.Pop();

					if (slotMap.TryGetValue(next, out slot) && slot.enabled)
					{
						slot.isAlive = true;

						if (slot.value != null)
						{
							foreach (var slotPart in slot.value.enable)
							{
								queue.Push(slotPart.slotId);
							}
						}
					}
				}
			}

			/// <summary>
			/// Returns ids of parts in enabled slots, or the car's stock build while the scheme is
			/// blocked.
			/// </summary>
			public HashSet<int> ToPartList()
			{
				HashSet<int> list = new HashSet<int>();

				// Hack!!! Scheme rotation was blocked due chassis 
				// CARRACING-1368
				if (blocked)
				{
					// While blocked, the result is the stock set from EquipDefaults, not the slot
					// contents.
					CarPartDatabase.EquipDefaults(hostCarId, list);
					return list;
				}

				foreach (var val in slotMap.Values)
				{
					if (val.enabled && val.value != null)
					{
						list.Add(val.value.id);
					}
				}

				return list;
			}

			/// <summary>
			/// Same as ToPartList, filling the given set; forceAdd returns slot contents even while
			/// blocked.
			/// </summary>
			public void ToPartList(HashSet<int> parts, bool forceAdd = false)
			{
				parts.Clear();

				// Hack!!! Scheme rotation was blocked due chassis 
				// CARRACING-1368
				if (!forceAdd && blocked)
				{
					CarPartDatabase.EquipDefaults(hostCarId, parts);
					return;
				}

				foreach (var val in slotMap.Values)
				{
					if (val.enabled && val.value != null)
					{
						parts.Add(val.value.id);
					}
				}
			}

			/// <summary>
			/// Sets the default without enabling or filling the slot, creating it if needed.
			/// </summary>
			public void SetSlotDefault(int slotId, CarPart defaultValue)
			{
				GetOrAddSlot(slotId).defaultValue = defaultValue;
			}

			/// <summary>
			/// Fills a slot: a given value replaces the occupant, a given default replaces the
			/// default, and an empty slot takes the default; with no part it is disabled, otherwise
			/// the part's disables, inner enables (with their defaults), excludes and chassis
			/// includes are applied.
			/// </summary>
			public void ActivateSlot(int slotId, CarPart value, CarPart defaultValue)
			{
				SlotInfo slot = GetOrAddSlot(slotId);

				if (value != null)
				{
					slot.value = value;
				}

				if (defaultValue != null)
				{
					slot.defaultValue = defaultValue;
				}

				// Passing null as value keeps the previous occupant, so reopening a slot restores
				// the part it held before.
				if (slot.value == null)
				{
					slot.value = slot.defaultValue;
				}

				if (slot.value == null)
				{
					slot.enabled = false;
					return;
				}

				slot.enabled = true;

				foreach (var disableSlot in slot.value.disable)
				{
					DeactivateSlot(disableSlot);
				}

				// Inner slots are opened recursively with their default parts as fallback only.
				foreach (var enableSlot in slot.value.enable)
				{
					ActivateSlot(enableSlot.slotId, null, CarPartDatabase.GetPartById(enableSlot.partId));
				}

				foreach (var partId in slot.value.exclude)
				{
					blackList.Add(partId);
				}

				// Hack!!! Any part in this slot allowed to assemble any part in base list,
				// due backward compatibility and devkit bug
				if (slotId == SLOT_ID_CHASSIS)
				{
					// Only the CHASSIS slot feeds the base list.
					foreach (var partId in slot.value.include)
					{
						baseList.Add(partId);
					}
				}
			}

			/// <summary>
			/// Switches off an enabled slot and undoes its part's effects: disabled slots reopen,
			/// inner slots close, excludes leave the blacklist and chassis includes leave the base
			/// list; a disabled slot is left untouched.
			/// </summary>
			public void DeactivateSlot(int slotId)
			{
				SlotInfo slot = GetOrAddSlot(slotId);
				if (!slot.enabled)
				{
					return;
				}

				slot.enabled = false;
				if (slot.value == null)
				{
					return;
				}

				// The occupant stays stored in the slot, so a later ActivateSlot with null value
				// brings it back.
				foreach (var disableSlot in slot.value.disable)
				{
					ActivateSlot(disableSlot, null, null);
				}

				foreach (var enableSlot in slot.value.enable)
				{
					DeactivateSlot(enableSlot.slotId);
				}

				foreach (var partId in slot.value.exclude)
				{
					blackList.Remove(partId);
				}

				if (slotId == SLOT_ID_CHASSIS)
				{
					foreach (var partId in slot.value.include)
					{
						baseList.Remove(partId);
					}
				}
			}

			/// <summary>
			///     Only for part equip/dismount process, because this method is not compatible with all game event
			///     chains CARR-739
			/// </summary>
			public void DismountPart(CarPart part)
			{
				// Undoes a part's effects as DeactivateSlot does, but leaves its own slot enabled
				// and filled; the chassis check uses the part's takes because no slot id is given.
				if (part == null)
				{
					return;
				}

				foreach (var enableSlot in part.enable)
				{
					DeactivateSlot(enableSlot.slotId);
				}

				foreach (var disableSlot in part.disable)
				{
					ActivateSlot(disableSlot, null, null);
				}

				foreach (var exclude in part.exclude)
				{
					blackList.Remove(exclude);
				}

				// Hack!!!
				if (part.take.Contains(SLOT_ID_CHASSIS))
				{
					foreach (var include in part.include)
					{
						baseList.Remove(include);
					}
				}
			}

			/// <summary>
			/// Returns the slot, creating an enabled empty one if absent; activation and
			/// deactivation use this, so they can add slots to the map.
			/// </summary>
			public SlotInfo GetOrAddSlot(int slotId)
			{
				SlotInfo itm;
				if (slotMap.TryGetValue(slotId, out itm))
				{
					return itm;
				}

				itm = new SlotInfo();
				slotMap.Add(slotId, itm);
				return itm;
			}

			/// <summary>
			/// Lookup only; returns null for an absent slot, so Equip can skip takes the scheme
			/// does not contain.
			/// </summary>
			public SlotInfo GetSlot(int slotId)
			{
				SlotInfo itm;
				slotMap.TryGetValue(slotId, out itm);
				return itm;
			}
		}
	}
}
