/*
 * A Unity asset type that holds one PS4TrophyData reference.
 */
using UnityEngine;

public class XboxDataContainer : ScriptableObject
{
    public PS4TrophyData trophyData;
}
