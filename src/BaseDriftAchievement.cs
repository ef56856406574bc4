/*
 * Base for per-frame drift achievement detectors. Init binds a DriftController and resets state,
 * and each subclass's Update(dt) watches that controller and raises onAchievementReceive with the
 * type, a table index and a value. Listeners attach through Subscribe and Unsubscribe. FindIndex
 * is the shared lookup over Vector2 tables, where x is a threshold and y the value passed with the
 * event.
 */
using System;
using UnityEngine;

public abstract class BaseDriftAchievement
{
    public bool isWorkInTandems = true;
    protected DriftController m_driftController;
    protected bool m_isTracking;

    public enum AchievementType
    {
        None,
        Speed,        
        SideChange,
        Angle,
        Accuracy,
        Quality,
        Jump,
        Backward,
        ClippingZone,
        ClippingPoint,
        Addition,
        CustomForEvent,
        KissTheWall,
        Fail,
        ReverseWallTouch
    }
    public AchievementType AchieveType { get; protected set; }

    protected Action<AchievementType, int, float> onAchievementReceive;

    public void Subscribe(Action<AchievementType, int, float> action) => onAchievementReceive += action;
    public void Unsubscribe(Action<AchievementType, int, float> action) => onAchievementReceive -= action;
    
    /// <summary>
    /// Returns this so the call can be chained straight after construction.
    /// </summary>
    public BaseDriftAchievement DeacivateInTandems()
    {
        isWorkInTandems = false;
        return this;
    }

    /// <summary>
    /// Reset is virtual, so a subclass's own Reset runs here, before that subclass's constructor
    /// body has run.
    /// </summary>
    public virtual void Init(DriftController driftController)
    {
        m_driftController = driftController;
        Reset();
    }

    public virtual void Reset()
    {
        m_isTracking = false;
    }

    public abstract void Update(float dt);

    protected int FindIndex(float param, Vector2[] table)
    {
        return FindIndex(param, table, 0);
    }

    /// <summary>
    /// Returns the last index from startIndx whose x is at or below param, stopping at the first
    /// larger x, so x must ascend. With x = {1, 3, 5}, param 4 gives 1 and param 0.5 gives -1. A
    /// null table, or a startIndx at or past the end, also gives -1.
    /// </summary>
    protected int FindIndex(float param, Vector2[] table, int startIndx)
    {
        if ( table == null ) return -1;

        int result = -1;
        for (int i = startIndx; i < table.Length && param >= table[i].x; i++)
        {
            result = i;
        }

        return result;
    }
}
