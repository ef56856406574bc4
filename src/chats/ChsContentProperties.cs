/*
 * Protobuf enum of chat content properties; OriginalName holds each proto name.
 */
using Google.Protobuf.Reflection;

namespace chats {
public enum ChsContentProperties {
  [OriginalName("UNKNOWN")] Unknown = 0,
  [OriginalName("HISTORY_SIZE")] HistorySize = 1,
}
}
