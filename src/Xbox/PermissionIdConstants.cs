/*
 * Permission kinds numbered 0 to 13 in declaration order. The hex comments on values 10 to 13
 * restate those same numbers, so any renumbering must keep them in step.
 */
namespace Xbox {
public enum PermissionIdConstants
  {
    ViewTargetUserCreatedContent = 0,
    BroadcastWithTwitch = 1,
    PlayMultiplayer = 2,
    ViewTargetMusicStatus = 3,
    ViewTargetVideoStatus = 4,
    ViewTargetPresence = 5,
    ViewTargetExerciseInfo = 6,
    ViewTargetMusicHistory = 7,
    ViewTargetVideoHistory = 8,
    ViewTargetGameHistory = 9,
    ViewTargetProfile = 10, // 0x0000000A
    CommunicateUsingVoice = 11, // 0x0000000B
    CommunicateUsingVideo = 12, // 0x0000000C
    CommunicateUsingText = 13, // 0x0000000D
}
}
