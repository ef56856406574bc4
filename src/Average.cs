/*
 * Keeps running statistics over pushed samples and updates the mean incrementally, so no samples
 * are stored; Reset zeroes everything.
 */
using UnityEngine;

public class Average
{
	public float last { get; private set; }
	public float max { get; private set; }
	public float min { get; private set; }
	public int count { get; private set; }
	public float average { get; private set; }
	
	public Average()
	{
		Reset();
	}

	public void Push(float value)
	{
		last = value;
		// Count increments before dividing: with mean 2 over 2 samples, pushing 5 gives (2*2+5)/3
		// = 3.
		average = (average * count + value) / ++count;
		max = count == 1 ? value : Mathf.Max(max, value);
		min = count == 1 ? value : Mathf.Min(min, value);
	}

	public float GetValue(bool average)
	{
		return average ? this.average : last;
	}

	public void Reset()
	{
		last = max = min = average = count = 0;
	}
}
