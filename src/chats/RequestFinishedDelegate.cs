/*
 * Callback type that takes a single ChsOutcomingMessageDTO and returns nothing.
 */
namespace chats {
public delegate void RequestFinishedDelegate(ChsOutcomingMessageDTO message);
}
