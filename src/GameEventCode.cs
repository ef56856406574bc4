// The game's time-limited events; content bound to an event is available once the event allows it
// (GameplayEvents.IsContentAvailable). None is "no event" (also read as NONE and Free).
public enum GameEventCode
{
	None = 0,
	NONE = None,
	Free = None,

	Halloween = 1,
}
