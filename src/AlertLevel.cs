// How loud a log message is; a log group prints the messages at its level and above.
public enum AlertLevel
{
	Silence,
	Notify,
	Warning,
	Error,
	FatalError
}

// Which results of a check a log group prints.
public enum CheckLevel
{
	Silence,
	Any,
	Success,
	Fail
}
