namespace GUIManagement
{
	// Why a player or a room is reported (UIReportContext); the values index its reason texts.
	public enum ReasonType
	{
		NONE = 0,
		ROOM_NAME = 1,
		CHEATING = 2,
		GRIEFING = 3,
		LIVERY = 4
	}
}
