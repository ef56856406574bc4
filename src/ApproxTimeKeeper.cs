/*
 * Gates periodic work on a stopwatch started at construction: poll ShouldExecute and call Reset
 * after running; ResetToNow backdates the mark so the next poll passes.
 */
using System.Diagnostics;
using UnityEngine;
using Stopwatch = System.Diagnostics.Stopwatch;

public class ApproxTimeKeeper
{
    public long intervalMs { get; set; }
    public bool isEnabled { get; set; }

    private long m_lastExecutionTime;

    private readonly Stopwatch m_timer = new Stopwatch();

    public ApproxTimeKeeper(long intervalMs)
    {
        isEnabled = true;
        this.intervalMs = intervalMs;
        m_timer.Start();
    }

    /// <summary>
    /// Example: intervalMs 100 and epsilonMs 5 pass once more than 95 ms have elapsed since the
    /// mark.
    /// </summary>
    public bool ShouldExecute(long epsilonMs)
    {
        return isEnabled && (m_timer.ElapsedMilliseconds - m_lastExecutionTime > (intervalMs - epsilonMs));
    }

    public void Reset()
    {
        m_lastExecutionTime = m_timer.ElapsedMilliseconds;
    }

    public void ResetToNow()
    {
        Reset();
        m_lastExecutionTime = m_timer.ElapsedMilliseconds - intervalMs;
    }
}
