// What the top panel shows: a title, or the switchable header actions (tabs).
public enum ETopPanelState
{
	Title,
	Actions
}
