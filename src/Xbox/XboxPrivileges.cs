namespace Xbox
{
  /// <summary>
  /// Each value is a fixed privilege number, and the trailing hex comments restate it. The numbers
  /// are sparse between 185 and 255 and are listed out of order. Because every value is written
  /// out, moving a member does not change any number, but editing a number does. This is not a
  /// flags enum, and the values share bits, so OR-ing members gives no useful result. For example,
  /// XPRIVILEGE_CROSS_NETWORK_PLAY (185) | XPRIVILEGE_BROADCAST (190) is 191, which no member has.
  /// default(XboxPrivileges) is 0 and also names no member, so an unset field holds a value outside
  /// the list. Pass one member per check.
  /// </summary>
  public enum XboxPrivileges
  {
    /// <summary>
    /// Determines whether an Xbox Live user can add players to their Friend List.
    /// </summary>
    XPRIVILEGE_ADD_FRIEND = 255, // 0x000000FF
    /// <summary>
    /// Determines whether an Xbox Live user can use Xbox Live cross network play.
    /// </summary>
    XPRIVILEGE_CROSS_NETWORK_PLAY = 185, // 0x000000B9
    /// <summary>
    /// Determines whether an Xbox Live user can broadcast video game play via the Xbox 360 HDMI port.
    /// </summary>
    XPRIVILEGE_BROADCAST = 190, // 0x000000BE
    /// <summary>
    /// Determines whether an Xbox Live user can  join cloud gaming sessions.
    /// </summary>
    XPRIVILEGE_CLOUD_GAMING_JOIN_SESSION = 208, // 0x000000D0
    /// <summary>
    /// Determines whether an Xbox Live user can  create cloud gaming sessions.
    /// </summary>
    XPRIVILEGE_CLOUD_GAMING_MANAGE_SESSION = 207, // 0x000000CF
    /// <summary>
    ///  Determines whether an Xbox Live user can  use Xbox Cloud Saved Games.
    /// </summary>
    XPRIVILEGE_CLOUD_SAVED_GAMES = 209, // 0x000000D1
    /// <summary>
    /// Determines whether an Xbox Live user can communicate with the distribution network on their console.
    /// </summary>
    XPRIVILEGE_COMMUNICATIONS = 252, // 0x000000FC
    /// <summary>
    /// Determines whether an Xbox Live user participate in voice chat (game chat) with their friends while playing a game.
    /// </summary>
    XPRIVILEGE_COMMUNICATION_VOICE_INGAME = 205, // 0x000000CD
    /// <summary>
    /// Determines whether PC gamers can participate in Skype chat with their friends while playing a game.
    /// </summary>
    XPRIVILEGE_COMMUNICATION_VOICE_SKYPE = 206, // 0x000000CE
    /// <summary>
    /// Determines whether an Xbox Live user can download and upgrade free content.
    /// </summary>
    XPRIVILEGE_FREE_CONTENT = 193, // 0x000000C1
    /// <summary>
    /// Determines whether an Xbox Live user can record and view gameplay footage.
    /// </summary>
    XPRIVILEGE_GAME_DVR = 198, // 0x000000C6
    /// <summary>
    /// Determines whether an Xbox Live user can join Parties.
    /// </summary>
    XPRIVILEGE_MULTIPLAYER_PARTIES = 203, // 0x000000CB
    /// <summary>
    /// Determines whether an Xbox Live user can join Multiplayer Sessions.
    /// </summary>
    XPRIVILEGE_MULTIPLAYER_SESSIONS = 254, // 0x000000FE
    /// <summary>
    /// Determines whether third-party upsell messaging is displayed for the user.
    /// </summary>
    XPRIVILEGE_NOUPSELL = 215, // 0x000000D7
    /// <summary>
    /// Determines whether an Xbox Live user can purchase and download premium content.
    /// </summary>
    XPRIVILEGE_PREMIUM_CONTENT = 214, // 0x000000D6
    /// <summary>
    /// Determines whether an Xbox Live user can purchase and play premium video.
    /// </summary>
    XPRIVILEGE_PREMIUM_VIDEO = 224, // 0x000000E0
    /// <summary>
    /// Determines whether an Xbox Live user can view other user profiles.
    /// </summary>
    XPRIVILEGE_PROFILE_VIEWING = 249, // 0x000000F9
    /// <summary>
    /// Determines whether an Xbox Live user can  purchase Marketplace content from 
    /// their console or membership portal (www.xbox.com).
    /// </summary>
    XPRIVILEGE_PURCHASE_CONTENT = 245, // 0x000000F5
    /// <summary>
    /// Determines whether an Xbox Live user can  share content on the Xbox Live service.
    /// </summary>
    XPRIVILEGE_SHARE_CONTENT = 211, // 0x000000D3
    /// <summary>
    /// Determines whether an Xbox Live user can share fitness content with Kinect gameplay.
    /// </summary>
    XPRIVILEGE_SHARE_KINECT_CONTENT = 199, // 0x000000C7
    /// <summary>
    /// Determines whether an Xbox Live user can share content via social networks 
    /// (such as Facebook and Twitter).
    /// </summary>
    XPRIVILEGE_SOCIAL_NETWORK_SHARING = 220, // 0x000000DC
    /// <summary>
    /// Determines whether an Xbox Live user can  subscribe for access to recurring content.
    /// </summary>
    XPRIVILEGE_SUBSCRIPTION_CONTENT = 219, // 0x000000DB
    /// <summary>
    /// Determines whether an Xbox Live user can view content and games 
    /// created by users as part of distribution network.
    /// </summary>
    XPRIVILEGE_USER_CREATED_CONTENT = 247, // 0x000000F7
    /// <summary>
    /// Determines whether an Xbox Live user can use their Kinect Sensor for video calls. 
    /// </summary>
    XPRIVILEGE_VIDEO_COMMUNICATIONS = 235, // 0x000000EB
    /// <summary>
    /// Determines whether an Xbox Live user can view their Friends List.
    /// </summary>
    XPRIVILEGE_VIEW_FRIENDS_LIST = 197, // 0x000000C5
    /// <summary>
    /// Determines whether an Xbox Live user can access the web browser to browse the Internet.
    /// </summary>
    XPRIVILEGE_INTERNET_BROWSING = 217, // 0x000000D9
    /// <summary>
    /// Determines whether an Xbox Live user can join sessions in multiplayer games 
    /// over the Xbox Live network.
    /// </summary>
    XPRIVILEGE_SESSIONS = 189, // 0x000000BD
    /// <summary>
    /// Determines whether Xbox 360 users can upload exercise information.
    /// </summary>
    XPRIVILEGE_FITNESS_UPLOAD = 195, // 0x000000C3
  }
}
