/*
 * Asset that groups the activity-feed thresholds with the trophy data.
 */
using UnityEngine;

public class PS4DataContainer : ScriptableObject
{
    public ActivityFeedTasksData activityFeedTasksData;
    public PS4TrophyData trophyData;
}
