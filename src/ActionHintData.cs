using Action = System.Action;

// A hint of the bottom panel: its text, the input action that runs it, and what it runs.
public class ActionHintData
{
	public string hint;
	public GameInput.ActionType type;
	public Action action;
}

// A hint of the bottom panel that only shows a text.
public class HintOnlyData
{
	public string hint;
}

// A header action (tab) of the top panel.
public class HeaderActionData
{
	public string text;
	public Action action;
}
