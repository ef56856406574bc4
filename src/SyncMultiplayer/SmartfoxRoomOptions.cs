/*
 * Holds one multiplayer room's settings and converts them between a Sfs2X room, a lobby map of
 * string properties and three outgoing forms: a full settings object, a string dictionary, and a
 * list of only the changed room variables. Most setters record the wire key of the field they
 * change in a shared set. ToChangedSfsVariables sends and empties that set, and the full snapshot
 * methods clear it. Reading from a live room goes through GetVar, which substitutes a placeholder
 * for missing variables, so absent values come back as neutral defaults.
 */
using System.Collections.Generic;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using GameOverlay;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using UnityEngine;

namespace SyncMultiplayer
{
	public class SmartfoxRoomOptions
	{
		/// <summary>
		/// Short wire keys shared by room variables, the settings object and the lobby property
		/// map. A field must use the same key in all of them, or it will not round-trip.
		/// </summary>
		public const string NAME_KEY = "n";
		public const string ROOM_CAPTION = "c";
		public const string ROOM_VERSION = "k";
		public const string CROSS_PLAY_MASK = "x";
		public const string ROOM_MODNAME = "j";
		public const string MAX_USERS_KEY = "m";
		public const string TRACK_ID_KEY = "2";
		public const string ROOM_SETTINGS = "s";
		public const string VOTEMAP_LOCKROOM = "l";
		public const string ROOM_PLAYERS_LIST = "o";
		public const string XBOX_ROOM_GUID = "g";
		public const string ROOM_CREATOR_ID = "3";
		public const string ROOM_NIGHTMODE = "nm";
		public const string ROOM_LIGHT_MODE = "lm";
		public const string BANNED_USERS_LIST = "bu";
		public const string ROOM_ADHESION_LIMIT = "al";
		public const string CHAMP_MODE = "ch";

		/// <summary>
		/// Placeholder returned by GetVar when the room lacks a variable. IsNull is true and each
		/// getter returns a neutral value (false, 0.0, -1, null or an empty string), so callers
		/// never get a null variable.
		/// </summary>
		public class NullRoomVariable : RoomVariable
		{
			public bool IsPrivate { get; set; }

			public bool IsPersistent { get; set; }

			public string Name { get; set; }

			public VariableType Type { get; set; }

			public object Value { get; set; }

			public bool GetBoolValue()
			{
				return false;
			}

			public double GetDoubleValue()
			{
				return 0.0;
			}

			public int GetIntValue()
			{
				return -1;
			}

			public ISFSArray GetSFSArrayValue()
			{
				return null;
			}

			public ISFSObject GetSFSObjectValue()
			{
				return null;
			}

			public string GetStringValue()
			{
				return "";
			}

			public bool IsNull()
			{
				return true;
			}

			public ISFSArray ToSFSArray()
			{
				return null;
			}
		}

		/// <summary>
		/// One placeholder instance is shared by all options objects, so anything written to its
		/// settable properties is seen by every instance.
		/// </summary>
		private static RoomVariable m_zeroSettings = new NullRoomVariable();

		private string m_Version;

		/// <summary>
		/// Packs two platform masks into one int: the mask set at creation in the upper 16 bits and
		/// the current mask in the lower 16.
		/// </summary>
		private int m_crossPlayMask;

		private string m_ModName;

		private int m_PlayerCount;

		private ObscuredString m_Name;

		private string m_Caption;

		private string m_filteredCaption;

		private string m_roomPlayersList;

		private string m_bannedUsersList = string.Empty;

		private string m_handleId = string.Empty;

		/// <summary>
		/// Wire keys of fields changed since the last snapshot or ToChangedSfsVariables call. Only
		/// these fields go out in ToChangedSfsVariables.
		/// </summary>
		private HashSet<string> m_changedProps = new HashSet<string>();

		private int m_MaxPlayers;

		private int m_TrackID;

		private RoomData.RoomSettingFlags m_RoomSettings;

		private bool m_VoteMapLocked;

		private string m_xboxRoomGuid;

		private string m_roomCreatorId;

		private bool m_roomNightMode;

		private string m_roomLightPreset;

		private int m_roomAdhLimit;

		/// <summary>
		/// Reused by every ToRoomSettings call, so a returned object is overwritten by the next
		/// call.
		/// </summary>
		private SFSObject m_settingsSFSObject = new SFSObject();

		private bool m_champModeRoom;

		public Room Room { get; private set; }

		public string Version
		{
			get
			{
				return m_Version;
			}
			set
			{
				// Setting the version records no change, and the same holds for ModName. Both
				// values reach the server only through the full snapshot methods.
				m_Version = value;
			}
		}

		private int CrossPlayMask
		{
			get
			{
				return m_crossPlayMask;
			}
			set
			{
				if (m_crossPlayMask != value)
				{
					m_changedProps.Add("x");
					m_crossPlayMask = value;
				}
			}
		}

		public int InitialCrossPlayMask
		{
			get
			{
				return m_crossPlayMask >> 16;
			}
			set
			{
				value &= UserPlatform.AllMask;
				// The masked value goes into both halves, so the current mask starts equal to the
				// initial one. A masked value of 5 stores 0x50005.
				CrossPlayMask = value | (value << 16);
			}
		}

		public int CurrentCrossPlayMask
		{
			get
			{
				return m_crossPlayMask & 0xFFFF;
			}
			set
			{
				value &= UserPlatform.AllMask;
				// Keeps bits 16 to 30 and replaces only the low half. With 0x50005 and a masked
				// value of 1 the field becomes 0x50001, and InitialCrossPlayMask still reads 5.
				CrossPlayMask = (m_crossPlayMask & 0x7FFF0000) | value;
			}
		}

		public string ModName
		{
			get
			{
				if (!string.IsNullOrEmpty(m_ModName))
				{
					return m_ModName;
				}
				return "";
			}
			set
			{
				m_ModName = value;
			}
		}

		/// <summary>
		/// Uses the live user count when a Room is attached, otherwise the lobby count, and never
		/// reports below 1. A listed room with 0 users reads as 1.
		/// </summary>
		public int PlayerCount => Mathf.Max(1, (Room == null) ? m_PlayerCount : Room.UserCount);

		public ObscuredString Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
				m_changedProps.Add("n");
			}
		}

		public string NotFilteredCaption => m_Caption;

		public string Caption
		{
			get
			{
				return m_filteredCaption;
			}
			set
			{
				// Stores the raw text, refreshes the filtered copy and marks c even when the text
				// is unchanged. The getter returns the filtered text, while NotFilteredCaption and
				// every outgoing form use the raw one.
				m_Caption = value;
				InitFilterCaption();
				m_changedProps.Add("c");
			}
		}

		public string RoomPlayersList
		{
			get
			{
				return m_roomPlayersList;
			}
			set
			{
				m_roomPlayersList = value;
				m_changedProps.Add("o");
			}
		}

		public string BannedUsersList
		{
			get
			{
				return m_bannedUsersList;
			}
			set
			{
				m_bannedUsersList = value;
				m_changedProps.Add("bu");
			}
		}

		public int MaxPlayers
		{
			get
			{
				return m_MaxPlayers;
			}
			set
			{
				// Marks m only on a real change but always stores the value.
				if (m_MaxPlayers != value)
				{
					m_changedProps.Add("m");
				}
				m_MaxPlayers = value;
			}
		}

		public int TrackID
		{
			get
			{
				return m_TrackID;
			}
			set
			{
				if (m_TrackID != value)
				{
					m_changedProps.Add("2");
				}
				m_TrackID = value;
			}
		}

		public RoomData.RoomSettingFlags RoomSettings
		{
			get
			{
				return m_RoomSettings;
			}
			set
			{
				if (m_RoomSettings != value)
				{
					m_changedProps.Add("s");
				}
				m_RoomSettings = value;
			}
		}

		public bool VoteMapLocked
		{
			get
			{
				return m_VoteMapLocked;
			}
			set
			{
				if (m_VoteMapLocked != value)
				{
					m_changedProps.Add("l");
				}
				m_VoteMapLocked = value;
			}
		}

		public string XboxRoomGuid
		{
			get
			{
				// A stored literal "null" reads as empty. Any other value, including a real null,
				// is returned as it is.
				if (!(m_xboxRoomGuid == "null"))
				{
					return m_xboxRoomGuid;
				}
				return string.Empty;
			}
			set
			{
				// This setter and those after it store and mark only when the value differs.
				if (m_xboxRoomGuid != value)
				{
					m_xboxRoomGuid = value;
					m_changedProps.Add("g");
				}
			}
		}

		public string RoomCreatorId
		{
			get
			{
				return m_roomCreatorId;
			}
			set
			{
				if (m_roomCreatorId != value)
				{
					m_changedProps.Add("3");
					m_roomCreatorId = value;
				}
			}
		}

		public bool RoomNightMode
		{
			get
			{
				return m_roomNightMode;
			}
			set
			{
				if (m_roomNightMode != value)
				{
					m_changedProps.Add("nm");
					m_roomNightMode = value;
				}
			}
		}

		public string RoomLightPreset
		{
			get
			{
				return m_roomLightPreset;
			}
			set
			{
				if (m_roomLightPreset != value)
				{
					m_changedProps.Add("lm");
					m_roomLightPreset = value;
				}
			}
		}

		public int RoomAdhLimit
		{
			get
			{
				return m_roomAdhLimit;
			}
			set
			{
				if (m_roomAdhLimit != value)
				{
					m_changedProps.Add("al");
					m_roomAdhLimit = value;
				}
			}
		}

		public bool ChampModeRoom
		{
			get
			{
				return m_champModeRoom;
			}
			set
			{
				if (m_champModeRoom != value)
				{
					m_changedProps.Add("ch");
					m_champModeRoom = value;
				}
			}
		}

		public SmartfoxRoomOptions()
		{
		}

		/// <summary>
		/// Builds options from a lobby listing whose properties are all strings. No Room is
		/// attached, so PlayerCount uses the listed count, and GetVar cannot be used on this
		/// object.
		/// </summary>
		public SmartfoxRoomOptions(SmartfoxLobby.RoomSingleInfo room)
		{
			string value = "";
			m_changedProps.Clear();
			m_Name = room.name;
			m_PlayerCount = room.usersNumber;
			room.properties.TryGetValue("c", out m_Caption);
			room.properties.TryGetValue("k", out m_Version);
			room.properties.TryGetValue("o", out m_roomPlayersList);
			room.properties.TryGetValue("bu", out m_bannedUsersList);
			room.properties.TryGetValue("g", out m_xboxRoomGuid);
			room.properties.TryGetValue("3", out m_roomCreatorId);
			room.properties.TryGetValue("nm", out value);
			// bool.TryParse yields false and int.TryParse yields 0 for a missing or malformed
			// value, so absent keys fall back to false and 0.
			bool.TryParse(value, out m_roomNightMode);
			room.properties.TryGetValue("lm", out m_roomLightPreset);
			string value2;
			room.properties.TryGetValue("al", out value2);
			int.TryParse(value2, out m_roomAdhLimit);
			room.properties.TryGetValue("ch", out var value3);
			bool.TryParse(value3, out m_champModeRoom);
			room.properties.TryGetValue("x", out value);
			int.TryParse(value, out m_crossPlayMask);
			// A negative mask is clamped to 0, which leaves no platform bits set.
			if (m_crossPlayMask < 0)
			{
				m_crossPlayMask = 0;
			}
			room.properties.TryGetValue("j", out m_ModName);
			room.properties.TryGetValue("m", out value);
			int.TryParse(value, out m_MaxPlayers);
			room.properties.TryGetValue("2", out value);
			int.TryParse(value, out m_TrackID);
			room.properties.TryGetValue("s", out value);
			int.TryParse(value, out var result);
			m_RoomSettings = (RoomData.RoomSettingFlags)result;
			room.properties.TryGetValue("l", out value);
			// Any positive number means locked, which matches the 1 or 0 written by the output
			// methods.
			if (!int.TryParse(value, out result))
			{
				result = 0;
			}
			m_VoteMapLocked = result > 0;
			InitFilterCaption();
		}

		/// <summary>
		/// Without a filter every name is fetched. With a filter, names outside the set return
		/// null, so the caller skips them.
		/// </summary>
		private RoomVariable GetVariable(string varName, HashSet<string> changedProps = null)
		{
			if (changedProps == null || changedProps.Contains(varName))
			{
				return GetVar(varName);
			}
			return null;
		}

		/// <summary>
		/// Refreshes fields from the attached Room's variables. Pass the names from a variable
		/// update to read only those, or null to read all. A requested name that is missing from
		/// the room gets the placeholder, so its field is overwritten with a neutral value, such as
		/// an empty caption.
		/// </summary>
		public void GetChangedVars(Room room, HashSet<string> changedProps = null)
		{
			RoomVariable variable;
			variable = GetVariable("c", changedProps);
			if (variable != null)
			{
				m_Caption = variable.GetStringValue();
			}
			variable = GetVariable("k", changedProps);
			if (variable != null)
			{
				Version = variable.GetStringValue();
			}
			variable = GetVariable("x", changedProps);
			if (variable != null)
			{
				// Clamps the placeholder's -1 to 0. The assignment goes through the property, so a
				// differing value also marks x as changed.
				CrossPlayMask = Mathf.Max(0, variable.GetIntValue());
			}
			variable = GetVariable("j", changedProps);
			if (variable != null)
			{
				ModName = variable.GetStringValue();
			}
			variable = GetVariable("2", changedProps);
			if (variable != null)
			{
				// Track id and adhesion limit are stored without a clamp, so a missing variable
				// leaves -1 in them.
				m_TrackID = variable.GetIntValue();
			}
			variable = GetVariable("s", changedProps);
			if (variable != null)
			{
				m_RoomSettings = (RoomData.RoomSettingFlags)Mathf.Max(0, variable.GetIntValue());
			}
			variable = GetVariable("o", changedProps);
			if (variable != null)
			{
				m_roomPlayersList = variable.GetStringValue();
			}
			variable = GetVariable("bu", changedProps);
			if (variable != null)
			{
				// The banned list arrives as an array and is stored as text with a comma after
				// each item, so items a and b give "a,b,". The placeholder returns null here,
				// which leaves the old list in place.
				ISFSArray sFSArrayValue = variable.GetSFSArrayValue();
				if (sFSArrayValue != null)
				{
					StringBuilder stringBuilder = new StringBuilder();
					foreach (object item in sFSArrayValue)
					{
						stringBuilder.Append($"{item},");
					}
					m_bannedUsersList = stringBuilder.ToString();
				}
			}
			variable = GetVariable("g", changedProps);
			if (variable != null)
			{
				m_xboxRoomGuid = variable.GetStringValue();
			}
			variable = GetVariable("3", changedProps);
			if (variable != null)
			{
				m_roomCreatorId = variable.GetStringValue();
			}
			variable = GetVariable("nm", changedProps);
			if (variable != null)
			{
				m_roomNightMode = variable.GetBoolValue();
			}
			variable = GetVariable("lm", changedProps);
			if (variable != null)
			{
				m_roomLightPreset = variable.GetStringValue();
			}
			variable = GetVariable("al", changedProps);
			if (variable != null)
			{
				m_roomAdhLimit = variable.GetIntValue();
			}
			if (changedProps == null || changedProps.Contains("l"))
			{
				m_VoteMapLocked = GetVoteMapLockedVar();
			}
			variable = GetVariable("ch", changedProps);
			if (variable != null)
			{
				m_champModeRoom = variable.GetBoolValue();
			}
		}

		private bool GetVoteMapLockedVar()
		{
			// Parses the value's text, so an int 1 reads as locked. The placeholder's null Value
			// gives null text, which fails to parse and reads as unlocked.
			if (!int.TryParse(GetVar("l").Value?.ToString(), out var result))
			{
				result = 0;
			}
			return result > 0;
		}

		/// <summary>
		/// Attaches a live room. Max users and name come from the room itself, then every variable
		/// is read because no filter is passed, and finally the caption is filtered.
		/// </summary>
		public SmartfoxRoomOptions(Room room)
		{
			m_changedProps.Clear();
			Room = room;
			m_MaxPlayers = room.MaxUsers;
			m_Name = room.Name;
			GetChangedVars(room);
			InitFilterCaption();
		}

		private void InitFilterCaption()
		{
			// Fills the filtered copy from the overlay cache for the raw caption in one call, with
			// no callback.
			Overlay.filterTextManager.TryGetFilteredCachedText(TextFilterType.Roomname, UserPlatform.Id.Unknown, m_Caption, out m_filteredCaption);
		}

		/// <summary>
		/// Returns the filtered caption at once. If filtering later yields a different text, the
		/// delegate replaces the stored copy and passes the new text to filteredCallback.
		/// </summary>
		public string FilterCaption(System.Action<string> filteredCallback = null)
		{
			m_filteredCaption = Overlay.filterTextManager.GetFilteredCachedText(TextFilterType.Roomname, UserPlatform.Id.Unknown, m_Caption, delegate(string filtered)
			{
				if (!m_filteredCaption.Equals(filtered))
				{
					m_filteredCaption = filtered;
					GeneralExtensions.Call(filteredCallback, filtered);
				}
			});
			return m_filteredCaption;
		}

		public SmartfoxRoomOptions Clone()
		{
			// MemberwiseClone copies references, so the clone shares Room and the settings object
			// with its source. Only the change set is replaced, so changes made on one copy are
			// not sent by the other.
			SmartfoxRoomOptions smartfoxRoomOptions = MemberwiseClone() as SmartfoxRoomOptions;
			smartfoxRoomOptions.m_changedProps = new HashSet<string>();
			return smartfoxRoomOptions;
		}

		/// <summary>
		/// Needs Room to be set. A missing name returns the shared placeholder, never null.
		/// </summary>
		public RoomVariable GetVar(string name)
		{
			if (Room.ContainsVariable(name))
			{
				return Room.GetVariable(name);
			}
			return m_zeroSettings;
		}

		public ISFSObject ToRoomSettings()
		{
			// A full snapshot carries every field, so any pending changes are dropped.
			m_changedProps.Clear();
			m_settingsSFSObject.PutUtfString("n", Name);
			m_settingsSFSObject.PutUtfString("c", m_Caption);
			m_settingsSFSObject.PutUtfString("k", Version);
			m_settingsSFSObject.PutInt("x", CrossPlayMask);
			m_settingsSFSObject.PutUtfString("j", ModName);
			// Max players is narrowed to a short and the settings flags to a byte, so flag bits
			// above 7 are cut off. The other writers apply the same casts.
			m_settingsSFSObject.PutShort("m", (short)MaxPlayers);
			m_settingsSFSObject.PutInt("2", TrackID);
			m_settingsSFSObject.PutByte("s", (byte)RoomSettings);
			m_settingsSFSObject.PutInt("l", VoteMapLocked ? 1 : 0);
			m_settingsSFSObject.PutUtfString("o", RoomPlayersList);
			m_settingsSFSObject.PutUtfString("bu", BannedUsersList);
			m_settingsSFSObject.PutUtfString("g", XboxRoomGuid);
			m_settingsSFSObject.PutUtfString("3", RoomCreatorId);
			m_settingsSFSObject.PutUtfString("lm", RoomLightPreset);
			m_settingsSFSObject.PutBool("nm", RoomNightMode);
			m_settingsSFSObject.PutInt("al", RoomAdhLimit);
			m_settingsSFSObject.PutBool("ch", ChampModeRoom);
			return m_settingsSFSObject;
		}

		public ICollection<RoomVariable> ToChangedSfsVariables()
		{
			// Adds one variable per marked key, using the same value casts as ToRoomSettings, then
			// clears the set so each change is sent once.
			List<RoomVariable> list = new List<RoomVariable>();
			if (m_changedProps.Contains("n"))
			{
				list.Add(new SFSRoomVariable("n", Name));
			}
			if (m_changedProps.Contains("x"))
			{
				list.Add(new SFSRoomVariable("x", CrossPlayMask));
			}
			if (m_changedProps.Contains("o"))
			{
				list.Add(new SFSRoomVariable("o", RoomPlayersList));
			}
			if (m_changedProps.Contains("bu"))
			{
				list.Add(new SFSRoomVariable("bu", BannedUsersList));
			}
			if (m_changedProps.Contains("g"))
			{
				list.Add(new SFSRoomVariable("g", XboxRoomGuid));
			}
			if (m_changedProps.Contains("3"))
			{
				list.Add(new SFSRoomVariable("3", RoomCreatorId));
			}
			if (m_changedProps.Contains("nm"))
			{
				list.Add(new SFSRoomVariable("nm", RoomNightMode));
			}
			if (m_changedProps.Contains("lm"))
			{
				list.Add(new SFSRoomVariable("lm", RoomLightPreset));
			}
			if (m_changedProps.Contains("al"))
			{
				list.Add(new SFSRoomVariable("al", RoomAdhLimit));
			}
			if (m_changedProps.Contains("c"))
			{
				list.Add(new SFSRoomVariable("c", m_Caption));
			}
			if (m_changedProps.Contains("m"))
			{
				list.Add(new SFSRoomVariable("m", (short)MaxPlayers));
			}
			if (m_changedProps.Contains("2"))
			{
				list.Add(new SFSRoomVariable("2", TrackID));
			}
			if (m_changedProps.Contains("s"))
			{
				list.Add(new SFSRoomVariable("s", (byte)RoomSettings));
			}
			if (m_changedProps.Contains("l"))
			{
				list.Add(new SFSRoomVariable("l", VoteMapLocked ? 1 : 0));
			}
			if (m_changedProps.Contains("ch"))
			{
				list.Add(new SFSRoomVariable("ch", ChampModeRoom));
			}
			m_changedProps.Clear();
			return list;
		}

		public ICollection<RoomVariable> ToSfsVariables()
		{
			m_changedProps.Clear();
			// Wraps the full settings object from ToRoomSettings in one public room variable.
			return new List<RoomVariable>
			{
				new SFSRoomVariable("", ToRoomSettings())
				{
					IsPrivate = false
				}
			};
		}

		public Dictionary<string, string> ToMasterServerRoomSettings()
		{
			m_changedProps.Clear();
			// Every value is text, so the lobby constructor can parse it back. Numbers use
			// ToString, and booleans become "True" or "False", which bool.TryParse accepts.
			return new Dictionary<string, string>
			{
				{
					"n",
					Name
				},
				{
					"c",
					m_Caption
				},
				{
					"k",
					Version
				},
				{
					"x",
					CrossPlayMask.ToString()
				},
				{
					"j",
					ModName
				},
				{
					"m",
					((short)MaxPlayers).ToString() ?? ""
				},
				{
					"2",
					TrackID.ToString() ?? ""
				},
				{
					"s",
					((byte)RoomSettings).ToString() ?? ""
				},
				{
					"l",
					(VoteMapLocked ? 1 : 0).ToString() ?? ""
				},
				{
					"o",
					RoomPlayersList
				},
				{
					"bu",
					BannedUsersList
				},
				{
					"g",
					XboxRoomGuid
				},
				{
					"3",
					RoomCreatorId
				},
				{
					"nm",
					RoomNightMode.ToString()
				},
				{
					"lm",
					RoomLightPreset
				},
				{
					"al",
					RoomAdhLimit.ToString()
				},
				{
					"ch",
					ChampModeRoom.ToString()
				}
			};
		}
	}
}
