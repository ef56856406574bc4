/*
 * Protobuf enum of attributes for entering a room, with proto names attached.
 */
using Google.Protobuf.Reflection;

namespace chats {
public enum ChsEnterRoomAttributes {
  [OriginalName("UNKNOWN")] Unknown = 0,
  [OriginalName("SUBSCRIPTIONS")] Subscriptions = 1
}
}
