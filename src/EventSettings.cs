using UnityEngine;

// Settings of the custom (Halloween) event: the pumpkins to collect, the seconds a clipping point adds to the
// race timer (once or twice touched), and when the event runs.
public class EventSettings : ScriptableObject
{
	public int maxCountPumpkins = 10;
	public int incTimerX1 = 3;
	public int incTimerX2 = 5;

	// the event runs each year from this day to that one (month, day)
	public int startMonth = 10;
	public int startDay = 15;
	public int endMonth = 11;
	public int endDay = 10;
}
