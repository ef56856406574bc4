/*
 * Turns game events into localized activity-feed stories. ProcessStory passes a story type and an
 * optional boxed value to DoProcessStory, which checks that type's condition against the shared
 * ActivityFeedTasksData. When the condition passes, it fills a StoryData with per-language
 * captions, condensed captions and a relative image path. FillCaptions builds the captions by
 * asking LocalizationService for a key in every language in m_allLanguages. m_feedTasksData and
 * m_allLanguages must be assigned before stories are processed, and nothing is built while the
 * task data or the CDN root URL is missing.
 */
using UnityEngine;
using System.Collections.Generic;
using ArrayExtension;

public class ActivityFeedService
{
	public static readonly string VISIT_WEBSITE_URL = "https://racing-online.example/ps4/";
	/// <summary>
	/// Image paths are relative and begin with a slash; DoProcessStory returns early while
	/// WebConfigManager.CdnRootUrl is null or empty.
	/// </summary>
	private static readonly string BOUGHT_CAR_URL = "/bought_car.jpg";
	private static readonly string BOUGHT_TRACK_URL = "/bought_track.jpg";
	private static readonly string DONE_NETWORK_RACES_URL = "/done_network_races.jpg";
	private static readonly string UNLOCKED_LEVEL_URL = "/unlocked_level.jpg";
	private static readonly string FRIEND_RACES_URL = "/friend_races.jpg";
	private static readonly string GAIN_RACE_POINTS_URL = "/gain_race_points.jpg";
	private static readonly string SINGLE_TANDEM_LEADER_POINTS_URL = "/single_tandem_leader_points.jpg";
	private static readonly string SINGLE_TANDEM_TOTAL_POINTS_URL = "/single_tandem_total_points.jpg";
	private static readonly string MP_WON_TANDEM_URL = "/mp_won_tandem_drift.jpg";
	private static readonly string MP_WON_TANDEM_XDS_URL = "/mp_won_tandem_drift_xds.jpg";

	public static System.Action<StoryData> postFeedAction;
	
	/// <summary>
	/// Threshold asset read by several cases below; while it is null or destroyed, no story is
	/// built.
	/// </summary>
	protected static ActivityFeedTasksData m_feedTasksData;
	protected static IList<LocalizationLanguageMeta> m_allLanguages;
	protected static GamePrefs m_prefs; 
	
	/// <summary>
	/// Payload for one story: captions has one entry per language that has both an id and a text,
	/// and subType holds the StoryType as an int.
	/// </summary>
	public class StoryData
	{
		public Caption[] captions;
		public Caption[] condensedCaptions;
		public string largeImgURL;
		public int subType;
	}

	/// <summary>
	/// Unknown is -1, so BuyCar is 0 and each later member counts up by one, ending with
	/// MPWonTandemDriftXDS at 9; these ints go into StoryData.subType.
	/// </summary>
	public enum StoryType
	{
		Unknown = -1,

		BuyCar,
		BuyTrack,
		DoneNetworkRace,
		LevelUnlocked,
		MPWonRaceVsFriend,
		GainRacePoints,
		SingleTandemLeaderPoints,
		SingleTandemTotalPoints,
		MPWonTandemDrift,
		MPWonTandemDriftXDS
	}

	/// <summary>
	/// languageCode comes from the language's own localization_id string, not from the
	/// SystemLanguage value.
	/// </summary>
	public struct Caption
	{
		public string languageCode;
		public string captionStr;
	}

	/// <summary>
	/// Always passes forcePost as false, so every threshold check below applies to calls made
	/// through here.
	/// </summary>
	public static void ProcessStory(StoryType storyType, object data = null)
	{
		DoProcessStory(false, storyType, data);
	}

	/// <summary>
	/// data is unboxed to the exact type each case reads, so a wrong boxed type, such as an int
	/// where a float is read, throws InvalidCastException; success is set only when the case's
	/// condition held.
	/// </summary>
	private static void DoProcessStory(bool forcePost, StoryType storyType, object data = null)
	{
		// Unity's object truth test is false for a null or destroyed asset.
		if (!m_feedTasksData)
		{
			return;
		}
		if (string.IsNullOrEmpty(WebConfigManager.CdnRootUrl))
		{
			return;
		}

		StoryData story = new StoryData();
		story.subType = (int)storyType;

		bool success = false;

		switch (storyType)
		{
			case StoryType.BuyCar:
				{
					// Null data gives an empty name, which is still passed as the caption's format
					// argument.
					string carName = string.Empty;
					if (data != null)
					{
						carName = (string)data;
					}
					story.captions = FillCaptions(LocalizationKeys.activity_feed_bought_car.KeyValue, carName);
					story.condensedCaptions = FillCaptions(LocalizationKeys.condensed_activity_feed_bought_car.KeyValue);
					story.largeImgURL = BOUGHT_CAR_URL;
					success = true;
				}
				break;

			case StoryType.BuyTrack:
				{
					string trackName = string.Empty;
					if(data != null)
					{
						trackName = (string)data;
					}
					story.captions = FillCaptions(LocalizationKeys.activity_feed_bought_track.KeyValue, trackName);
					story.condensedCaptions = FillCaptions(LocalizationKeys.condensed_activity_feed_bought_track.KeyValue);
					story.largeImgURL = BOUGHT_TRACK_URL;
					success = true;
				}
				break;

			case StoryType.DoneNetworkRace:
				{
					int networkRacesCount = 0;
					if(data != null)
					{
						networkRacesCount = (int)data;
					}
					// With forcePost false, the count must exactly equal one of the milestones;
					// with the default list 10, 25, 50, 100, 150, 200, a count of 25 matches and
					// 26 does not.
					if(forcePost || (m_feedTasksData && m_feedTasksData.networkRaces.IsNonEmpty()))
					{
						int[] networkRaces = m_feedTasksData.networkRaces;
					    var isNeedRace = System.Array.Exists(networkRaces, needRaces => (needRaces == networkRacesCount));
					    if(forcePost || isNeedRace)
						{
							story.captions = FillCaptions(LocalizationKeys.activity_feed_done_network_races.KeyValue, networkRacesCount);
							story.condensedCaptions = FillCaptions(LocalizationKeys.condensed_activity_feed_done_network_races.KeyValue);
							story.largeImgURL = DONE_NETWORK_RACES_URL;
							success = true;
						}
					}
				}
				break;

			case StoryType.LevelUnlocked:
				{
					int unlockedLevel = 0;
					if (data != null)
					{
						unlockedLevel = (int)data;
					}
					// Level 1, and the default 0 used for null data, produce no story; level 2 and
					// above do.
					if(unlockedLevel > 1)
					{
						story.captions = FillCaptions(LocalizationKeys.activity_feed_level_unlocked.KeyValue, unlockedLevel);
						story.condensedCaptions = FillCaptions(LocalizationKeys.condensed_activity_feed_level_unlocked.KeyValue);
						story.largeImgURL = UNLOCKED_LEVEL_URL;
						success = true;
					}
				}
				break;	
			case StoryType.MPWonRaceVsFriend:
				{
				    // This case ignores data and reads the friend-win count from StatsManager, so
				    // that stat must already be updated; with the default list 5, 10 … 30, the
				    // fifth win matches.
				    StatsManager.GetStat(StatsManager.EStats.MpFriendWins, out int friendsMPWinsRacesCount);
					if(forcePost || (m_feedTasksData && m_feedTasksData.friendRaces.IsNonEmpty()))
					{
						int[] friendRaces = m_feedTasksData.friendRaces;
					    var isNeedRace = System.Array.Exists(friendRaces, race => race == friendsMPWinsRacesCount);
					    if (forcePost || isNeedRace)
						{
							story.captions = FillCaptions(LocalizationKeys.activity_feed_friend_races.KeyValue, friendsMPWinsRacesCount);
							story.condensedCaptions = FillCaptions(LocalizationKeys.condensed_activity_feed_friend_races.KeyValue);
							story.largeImgURL = FRIEND_RACES_URL;
							success = true;
						}
					}
				}
				break;
			case StoryType.GainRacePoints:
			{
				int gainRacePoints = 0;
				if (data != null)
				{
					gainRacePoints = (int) data;
				}

				// With the default maxPointsPerRace of 50000, a race worth 50000 points or more
				// qualifies and 49999 does not.
				if (forcePost || gainRacePoints >= m_feedTasksData.maxPointsPerRace)
				{
					story.captions = FillCaptions(LocalizationKeys.activity_feed_gain_race_points.KeyValue, gainRacePoints);
					story.condensedCaptions = FillCaptions(LocalizationKeys.condensed_activity_feed_gain_race_points.KeyValue);
					story.largeImgURL = GAIN_RACE_POINTS_URL;
					success = true;
				}
				break;
			}

			case StoryType.SingleTandemLeaderPoints:
			{
				float leaderPoints = 0f;
				if (data != null)
				{
					leaderPoints = (float) data;
				}

				// The float score is compared with an int threshold; with the default 95, a score
				// of 94.9 misses and 95.0 qualifies.
				if (forcePost || leaderPoints >= m_feedTasksData.leaderPointsSingleTandem)
				{
					story.captions = FillCaptions(LocalizationKeys.activity_feed_single_tandem_leader.KeyValue, leaderPoints);
					story.condensedCaptions = FillCaptions(LocalizationKeys.condensed_activity_feed_single_tandem_leader.KeyValue);
					story.largeImgURL = SINGLE_TANDEM_LEADER_POINTS_URL;
					success = true;
				}
				break;
			}
			case StoryType.SingleTandemTotalPoints:
			{
				float totalPoints = 0f;
				if (data != null)
				{
					totalPoints = (float) data;
				}
				// Same rule against totalPointsSingleTandemDrift, 180 by default.
				if (forcePost || totalPoints >= m_feedTasksData.totalPointsSingleTandemDrift)
				{
					story.captions = FillCaptions(LocalizationKeys.activity_feed_single_tandem_total.KeyValue, totalPoints);
					story.condensedCaptions = FillCaptions(LocalizationKeys.condensed_activity_feed_single_tandem_total.KeyValue);
					story.largeImgURL = SINGLE_TANDEM_TOTAL_POINTS_URL;
					success = true;
				}
				break;
			}
		    // The two multiplayer tandem wins have no threshold and pass no caption argument.
		    case StoryType.MPWonTandemDrift:
		        story.captions = FillCaptions(LocalizationKeys.activity_feed_win_mp_tandem.KeyValue);
		        story.condensedCaptions = FillCaptions(LocalizationKeys.condensed_activity_feed_win_mp_tandem.KeyValue);
		        story.largeImgURL = MP_WON_TANDEM_URL;
		        success = true;
		        break;
		    case StoryType.MPWonTandemDriftXDS:
		        story.captions = FillCaptions(LocalizationKeys.activity_feed_win_mp_tandem_xds.KeyValue);
		        story.condensedCaptions = FillCaptions(LocalizationKeys.condensed_activity_feed_win_mp_tandem_xds.KeyValue);
		        story.largeImgURL = MP_WON_TANDEM_XDS_URL;
		        success = true;
		        break;
		}

	}

	/// <summary>
	/// Reads each language's own localization_id string as its code and the key's text formatted
	/// with args; a language missing either is left out, so the array can be shorter than the
	/// language list, or empty.
	/// </summary>
	private static Caption[] FillCaptions(string key, params object[] args)
	{
		List<Caption> captionsList = new List<Caption>();
		for (int i = 0; i < m_allLanguages.Count; i++)
		{
			SystemLanguage language = m_allLanguages[i].languageType;
			string id = LocalizationService.GetLanguageTranslate(language, LocalizationKeys.localization_id.KeyValue);
			string text = LocalizationService.GetLanguageTranslate(language, key, args);
			if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(id))
			{
				Caption caption = new Caption
				{
					languageCode = id,
					captionStr = text
				};
				captionsList.Add(caption);
			}
		}
		return captionsList.ToArray();
	}
}
