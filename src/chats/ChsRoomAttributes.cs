/*
 * Protobuf enum of room attribute keys; the proto name for Name is lowercase.
 */
using Google.Protobuf.Reflection;

namespace chats {
public enum ChsRoomAttributes {
  [OriginalName("UNKNOWN")] Unknown = 0,
  [OriginalName("name")] Name = 1
}
}
