/*
 * Queues and shows drift-event popups on the HUD and keeps point totals for each event kind.
 * Gameplay code calls the static Show or ShowAddition. Both always add points to countersEvents.
 * Then, if a live instance exists and popups aren't silenced, AddEvent creates a hidden popup from
 * the prefab and queues it. Update starts queued popups one at a time, skipping whatever is
 * showing, with at least 0.7 seconds between starts. The instance registers itself as m_current in
 * Awake and clears it in OnDestroy, and the static methods rely on that field.
 */
using PelvaLix;
using CodeStage.AntiCheat.ObscuredTypes;
using static LocalizationKeys;
using UnityEngine;
using UnityEngine.U2D;

public class UIDriftEventsContext : Binding.Base.BehaviourBindingTarget
{
    public HUD.UIDriftEvent DriftEventPrefab;

    [SerializeField]
    private SpriteAtlas m_icons;

    private HUD.UIDriftEvent m_showingEvent = null;

    private System.Collections.Generic.Queue<HUD.UIDriftEvent> m_queueEvents =
        new System.Collections.Generic.Queue<HUD.UIDriftEvent>();

    private float m_timeLastAdded = 0.0f;
    private const float m_timePauseStart = 0.7f;

    /// <summary>
    /// Localization keys indexed first by type and then by the event's AchievementType value cast
    /// to byte. Every row has 13 entries, so the same column means the same event in each row. Show
    /// reads its text key from here.
    /// </summary>
    static readonly LocalizationKeys.Key[][] namesTypes = new LocalizationKeys.Key[][]
    {
        new LocalizationKeys.Key[] {
            driftevent_failx1,
            driftevent_speed_x1,
            driftevent_sidechange_x1,
            driftevent_angle_x1,
            driftevent_accuracy_x1,
            driftevent_quality_x1,
            driftevent_jump_x1,
            driftevent_backward_x1,
            driftevent_clippingzone_x1,
            driftevent_clippingpoint_x1,
            driftevent_customClippingEvent_x1,
            driftevent_customClippingEvent_x1,
            driftevent_kissTheWall_x1,
        },
        new LocalizationKeys.Key[] {
            driftevent_failx1,
            driftevent_speed_x2,
            driftevent_sidechange_x2,
            driftevent_angle_x2,
            driftevent_accuracy_x2,
            driftevent_quality_x2,
            driftevent_jump_x2,
            driftevent_backward_x2,
            driftevent_clippingzone_x2,
            driftevent_clippingpoint_x2,
            driftevent_customClippingEvent_x2,
            driftevent_customClippingEvent_x2,
            driftevent_kissTheWall_x1,
        },
        new LocalizationKeys.Key[] {
            driftevent_failx1,
            driftevent_speed_x2,
            driftevent_sidechange_x2,
            driftevent_angle_x2,
            driftevent_accuracy_x2,
            driftevent_quality_x2,
            driftevent_jump_x2,
            driftevent_backward_x2,
            driftevent_clippingzone_x2,
            driftevent_clippingpoint_x3,
            driftevent_customClippingEvent_x2,
            driftevent_customClippingEvent_x2,
            driftevent_kissTheWall_x1,
        },
        new LocalizationKeys.Key[] {
            driftevent_failx1,
            driftevent_speed_x2,
            driftevent_sidechange_x2,
            driftevent_angle_x2,
            driftevent_accuracy_x2,
            driftevent_quality_x2,
            driftevent_jump_x2,
            driftevent_backward_x2,
            driftevent_clippingzone_x2,
            driftevent_clippingpoint_x4,
            driftevent_customClippingEvent_x2,
            driftevent_customClippingEvent_x2,
            driftevent_kissTheWall_x1,
        }
    };

    public static Key[][] NamesTypes => namesTypes;
    
    /// <summary>
    /// Point totals indexed the same way as namesTypes: six rows of namesTypes[0].Length counters
    /// each. ResetStatsEvents sets them all back to zero.
    /// </summary>
    public static readonly ObscuredInt[][] countersEvents = new ObscuredInt[][]
    {
        new ObscuredInt[namesTypes[0].Length],
        new ObscuredInt[namesTypes[0].Length],
        new ObscuredInt[namesTypes[0].Length],
        new ObscuredInt[namesTypes[0].Length],
        new ObscuredInt[namesTypes[0].Length],
        new ObscuredInt[namesTypes[0].Length]
    };

    private void Awake()
    {
        m_current = this;
    }

    private void OnDestroy()
    {
        m_current = null;
    }

    private static UIDriftEventsContext m_current = null;

    private void OnEnable()
    {
        m_queueEvents.Clear();
        // The r_points console switch is inverted here: while it is false, Show and ShowAddition
        // still count points but queue no popup.
        silenceByPointsOptions = !GameConsole.Bool["r_points"];
    }

    private void OnDisable()
    {
        Release();
    }

    public void Release()
    {
        if (m_showingEvent)
        {
            m_showingEvent.Release();
            m_showingEvent = null;
        }

        foreach (var ev in m_queueEvents)
        {
            ev.Release();
        }

        m_queueEvents.Clear();
    }

    private void AddEvent(BaseDriftAchievement.AchievementType driftEvent, LocalizationKeys.Key key, int type, int points)
    {
        // With no prefab, or while the UI is hidden, the event is dropped without a popup; its
        // points were already counted by the caller.
        if (DriftEventPrefab == null || KeepAliveManager.isUIHidden)
        {
            return;
        }

        // Events at or above ReverseWallTouch in the enum count as rare, except KissTheWall. Rare
        // events are highlighted even when type is 0.
        bool isRare = (int)driftEvent >= (int)BaseDriftAchievement.AchievementType.ReverseWallTouch && driftEvent != BaseDriftAchievement.AchievementType.KissTheWall;
        
        Sprite icon = null;
        if (m_icons)
        {
            // Icons are looked up by the lowercase enum name, and only for a type above 0 or for
            // Fail; otherwise icon stays null.
            if (type > 0 || driftEvent == BaseDriftAchievement.AchievementType.Fail)
            {
                icon = m_icons.GetSprite(driftEvent.ToString().ToLower());
            }
        }

        var localizedFormatString = key.LocalizedFormat("  " + points.DigitsWithSeparate());

        HUD.UIDriftEvent newItem = Instantiate(DriftEventPrefab, transform);
        newItem.Init(driftEvent, localizedFormatString.ConvertNGUIColorToRich(), type > 0 || isRare, icon, isRare);
        // Created inactive so it stays hidden until StartEvent calls Show on it.
        newItem.gameObject.SetActive(false);

        m_queueEvents.Enqueue(newItem);
    }

    private void StartEvent(HUD.UIDriftEvent ev)
    {
        if (m_showingEvent)
        {
            m_showingEvent.Skip();
        }

        ev.Show();
        m_showingEvent = ev;
        m_timeLastAdded = Time.time;
    }

    private void Update()
    {

        // Example: an item started at Time.time 10.0 sets m_timeLastAdded to 10.0, so the next
        // queued item starts on the first frame at 10.7 or later. Items queued sooner wait in
        // order.
        if (Time.time >= m_timeLastAdded + m_timePauseStart && m_queueEvents.Count > 0)
        {
            StartEvent(m_queueEvents.Dequeue());
        }
    }

    private static bool IsNotValid()
    {
        return !m_current || silenceByPointsOptions;
    }

    public static bool HaveShowing()
    {
        // Unity's object truth test makes this false once the current item or the instance has
        // been destroyed, not only when a field is null.
        return m_current && m_current.m_showingEvent;
    }

    public static void ShowAddition(BaseDriftAchievement.AchievementType driftEvent, LocalizationKeys.Key key, int type, int points)
    {
        // Counting happens before the validity check, so totals keep growing with no instance or
        // with popups silenced.
        ref ObscuredInt c = ref countersEvents[type][(int)(byte)driftEvent];
        c += points;

        if (IsNotValid())
        {
            return;
        }

        m_current.AddEvent(driftEvent, key, type, points);
    }

    public static void Show(BaseDriftAchievement.AchievementType driftEvent, int type, int points)
    {
        ref ObscuredInt c = ref countersEvents[type][(int)(byte)driftEvent];
        c += points;

        if (IsNotValid())
        {
            return;
        }

        var key = NamesTypes[type][(int)(byte)driftEvent];

        m_current.AddEvent(driftEvent, key, type, points);
    }

    public static bool silenceByPointsOptions = false;

    public static void ResetStatsEvents()
    {
        foreach (var counters in countersEvents)
        {
            for (int i = 0; i < counters.Length; i++)
                counters[i] = 0;
        }
    }

    public static void ResetDriftFail()
    {
        if (m_current == null)
        {
            return;
        }

        // Only a showing Fail item is skipped; queued items, including queued Fail items, are left
        // alone.
        if (m_current.m_showingEvent && m_current.m_showingEvent.typeAchiev == BaseDriftAchievement.AchievementType.Fail)
        {
            m_current.m_showingEvent.Skip();
            m_current.m_showingEvent = null;
        }
    }
    
    public static void Clear()
    {
        if (m_current == null)
        {
            return;
        }

        m_current.Release();
    }
}
