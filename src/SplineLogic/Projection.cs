namespace SplineLogic
{
	// Where a point falls against a line: before its start, beside it, or past its end.
	public enum Projection
	{
		Before,
		Inside,
		After
	}
}
