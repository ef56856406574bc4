// The state of a request to the game's web backend (WebConfigManager.status).
public enum QueryResultStatus
{
	NONE = 0,
	IN_PROGRESS,
	SUCCESS,
	FAILED
}
