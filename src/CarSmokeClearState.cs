using System.Collections.Generic;

// The cars whose tyre smoke is to be cleared at this step of the simulation (by their ids).
public class CarSmokeClearState
{
	public readonly List<uint> Requests = new List<uint>();
}
