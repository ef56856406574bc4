namespace TrackLayout.Data
{
	public enum CheckpointType
	{
		Start,
		Checkpoint,
		Finish
	}
}
