/*
 * Interval timer built on Environment.TickCount. ShouldExecute becomes true once more than
 * Interval milliseconds have passed since Reset, or when it is forced true. It stays false while
 * IsEnabled is false.
 */
using System;

public class TimeKeeper
{
    private int lastExecutionTime = Environment.TickCount;
    bool shouldExecute;
    public int Interval { get; set; }
    public bool IsEnabled { get; set; } = true;

    public bool ShouldExecute
    {
        get { return IsEnabled && (shouldExecute || Environment.TickCount - lastExecutionTime > Interval); }
        set { shouldExecute = value; }
    }

    public TimeKeeper(int interval)
    {
        Interval = interval;
    }

    public void Reset()
    {
        shouldExecute = false;
        lastExecutionTime = Environment.TickCount;
    }

    public void ResetToNow()
    {
        Reset();
        // Moving the start back by Interval makes ShouldExecute true as soon as the tick count
        // advances, because elapsed time must exceed Interval.
        lastExecutionTime = Environment.TickCount - Interval;
    }
}
