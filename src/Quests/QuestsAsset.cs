using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace Quests
{
	// The quests of the game (Resources/DB/Quests.xml): each has stages of parts (game events with the value
	// that completes them) and rewards (inventory items, such as the parts an engine swap takes).
	public class QuestsAsset : ScriptableObject
	{
		private const string DB_PATH = "DB/Quests";

		private static QuestsAsset s_db;

		// a stage is complete when one of its parts is, or when all of them are
		public enum PartCompleteType
		{
			OneOf,
			All,
		}

		// how an event's value meets the part's value: at least it (points), or at most it and above zero
		// (a finish position or a cup, 1 being the best)
		public enum CompareType
		{
			AtLeast,
			AtMost,
		}

		[Serializable]
		public class QuestPart
		{
			// the game event (also the localisation key of the part's text, formatted with completeValue)
			[XmlAttribute] public string itemId = string.Empty;
			[XmlAttribute] public int completeValue;
			[XmlAttribute] public CompareType compare = CompareType.AtLeast;

			public bool IsCompletedBy(int value)
			{
				return compare == CompareType.AtLeast ? value >= completeValue : value > 0 && value <= completeValue;
			}
		}

		[Serializable]
		public class QuestStage
		{
			[XmlAttribute] public PartCompleteType completeType = PartCompleteType.OneOf;

			[XmlElement("part")]
			public List<QuestPart> parts = new List<QuestPart>();
		}

		[Serializable]
		public class QuestReward
		{
			[XmlAttribute] public string itemId = string.Empty;
			[XmlAttribute] public int count = 1;
			[XmlAttribute("icon")] public string iconPath = string.Empty;

			private Sprite m_icon;

			[XmlIgnore] public string id => itemId;

			[XmlIgnore]
			public Sprite icon
			{
				get
				{
					if (m_icon == null && !string.IsNullOrEmpty(iconPath))
					{
						m_icon = Resources.Load<Sprite>(iconPath);
					}
					return m_icon;
				}
			}
		}

		[Serializable]
		public class QuestMeta
		{
			[XmlAttribute] public string id = string.Empty;

			// can be completed again and again
			[XmlAttribute] public bool repeatable = true;

			[XmlElement("stage")]
			public List<QuestStage> stages = new List<QuestStage>();

			[XmlElement("reward")]
			public List<QuestReward> rewards = new List<QuestReward>();
		}

		[XmlRoot("quests")]
		public class QuestsList
		{
			[XmlElement("quest")]
			public List<QuestMeta> quests = new List<QuestMeta>();
		}

		private List<QuestMeta> m_quests = new List<QuestMeta>();

		public List<QuestMeta> quests => m_quests;

		public static QuestsAsset LoadDB()
		{
			if (s_db != null)
			{
				return s_db;
			}

			s_db = CreateInstance<QuestsAsset>();
			s_db.name = "QuestsAsset";
			var text = Resources.Load<TextAsset>(DB_PATH);
			if (text != null)
			{
				try
				{
					var list = (QuestsList)new XmlSerializer(typeof(QuestsList)).Deserialize(new StringReader(text.text));
					s_db.m_quests = list.quests;
				}
				catch (Exception ex)
				{
					GameLog.Print(AlertLevel.Error, "DB", "Quests are broken: " + ex.GetBaseException().Message);
				}
			}
			return s_db;
		}
	}
}
