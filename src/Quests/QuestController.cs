using System.Collections.Generic;
using DI;
using UnityEngine;

namespace Quests
{
	// Completes the quests that a game event (a race result) satisfies and gives their rewards to the player's
	// inventory. The parts done in earlier events are kept in the player's prefs until the quest completes.
	public static class QuestController
	{
		private const string PROGRESS_KEY = "quest_part_{0}_{1}";
		private const string DONE_KEY = "quest_done_{0}";

		// the quests completed by the event with its value, and the rewards given; null when none
		public static List<(QuestsAsset.QuestMeta, List<QuestsAsset.QuestReward>)> EventCompleted(string eventId, int value)
		{
			QuestsAsset db = QuestsAsset.LoadDB();
			List<(QuestsAsset.QuestMeta, List<QuestsAsset.QuestReward>)> result = null;

			foreach (QuestsAsset.QuestMeta quest in db.quests)
			{
				if (!quest.repeatable && IsSet(string.Format(DONE_KEY, quest.id)))
				{
					continue;
				}
				if (!Advance(quest, eventId, value))
				{
					continue;
				}

				GiveRewards(quest);
				if (!quest.repeatable)
				{
					PlayerPrefs.SetString(string.Format(DONE_KEY, quest.id), "1");
				}
				result = result ?? new List<(QuestsAsset.QuestMeta, List<QuestsAsset.QuestReward>)>();
				result.Add((quest, new List<QuestsAsset.QuestReward>(quest.rewards)));
				GameLog.Print(AlertLevel.Notify, "Quests", $"Quest '{quest.id}' completed by {eventId} = {value}");
			}

			PlayerPrefs.Save();
			return result;
		}

		// records the event on the quest; true when every stage of the quest is complete
		private static bool Advance(QuestsAsset.QuestMeta quest, string eventId, int value)
		{
			bool touched = false;
			bool complete = quest.stages.Count > 0;
			for (int s = 0; s < quest.stages.Count; s++)
			{
				QuestsAsset.QuestStage stage = quest.stages[s];
				bool stageComplete = stage.completeType == QuestsAsset.PartCompleteType.All && stage.parts.Count > 0;
				for (int p = 0; p < stage.parts.Count; p++)
				{
					QuestsAsset.QuestPart part = stage.parts[p];
					string key = string.Format(PROGRESS_KEY, quest.id, s + "_" + p);
					bool done = IsSet(key);
					if (part.itemId == eventId && part.IsCompletedBy(value))
					{
						done = true;
						touched = true;
						PlayerPrefs.SetString(key, "1");
					}
					if (stage.completeType == QuestsAsset.PartCompleteType.OneOf)
					{
						stageComplete |= done;
					}
					else
					{
						stageComplete &= done;
					}
				}
				complete &= stageComplete;
			}

			if (complete)
			{
				ResetProgress(quest);
			}
			return touched && complete;
		}

		private static void ResetProgress(QuestsAsset.QuestMeta quest)
		{
			for (int s = 0; s < quest.stages.Count; s++)
			{
				for (int p = 0; p < quest.stages[s].parts.Count; p++)
				{
					PlayerPrefs.SetString(string.Format(PROGRESS_KEY, quest.id, s + "_" + p), "0");
				}
			}
		}

		private static bool IsSet(string key)
		{
			return PlayerPrefs.GetString(key, "0") == "1";
		}

		private static void GiveRewards(QuestsAsset.QuestMeta quest)
		{
			GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
			if (prefs == null)
			{
				return;
			}
			foreach (QuestsAsset.QuestReward reward in quest.rewards)
			{
				if (!string.IsNullOrEmpty(reward.itemId) && reward.count > 0)
				{
					prefs.inventory.AddItem(reward.itemId, reward.count, save: true, notify: true);
				}
			}
		}
	}
}
