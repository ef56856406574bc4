/*
 * Holds the lobby's three-state filter buttons (Ignore, On, Off) in a dictionary keyed by button
 * type, and tracks which filters were ignored when last saved. The UI cycles a button with
 * SetNextFlag and reads it back with GetFlagValue or IsFlagEnabled. SaveFlag records a button's
 * ignored status in a second dictionary and stores this whole object in the global game prefs.
 * GetIgnoredFilters turns that second dictionary into a comma-separated string.
 */
using System.Collections.Generic;
using System.Text;
using DI;

namespace SyncMultiplayer
{
    public class LobbyFilterState
    {
        public enum Flag
        {
            Ignore = 0,
            On,
            Off
        }

        /// <summary>
        /// Current state of each button; the constructor fills nine keys, and Reset adds a key for
        /// every enum value.
        /// </summary>
        private Dictionary<FilterButtonType, Flag> m_filterDict = new Dictionary<FilterButtonType, Flag>();
        /// <summary>
        /// Whether each saved button was Ignore at its last SaveFlag; only SaveFlag writes it.
        /// </summary>
        private Dictionary<FilterButtonType, bool> m_ignoredFilterDict = new Dictionary<FilterButtonType, bool>();
        /// <summary>
        /// Reused by GetIgnoredFilters on every call, so each returned string is built from a
        /// cleared buffer.
        /// </summary>
        private StringBuilder m_sb = new StringBuilder();

        private Flag driftMode;
        private Flag timeAttack;
        private Flag clippingPoints;
        private Flag collisions;
        private Flag vote;
        private Flag nightMode;
        private Flag password;
        private Flag fullRoom;
        private Flag friends;
        
        public LobbyFilterState()
        {
            // The fields are never assigned, so they hold the enum default (Ignore = 0), and every
            // entry starts as Ignore.
            m_filterDict[FilterButtonType.DriftMode]      = driftMode;
            m_filterDict[FilterButtonType.TimeAttack]     = timeAttack;
            m_filterDict[FilterButtonType.ClippingPoints] = clippingPoints;
            m_filterDict[FilterButtonType.Collisions]     = collisions;
            m_filterDict[FilterButtonType.Vote]           = vote;
            m_filterDict[FilterButtonType.NightMode]      = nightMode;
            
            m_filterDict[FilterButtonType.Password]       = password;
            m_filterDict[FilterButtonType.FullRoom]       = fullRoom;
            
            m_filterDict[FilterButtonType.Friends]        = friends;
        }

        public Flag GetFlagValue(FilterButtonType buttonType)
        {
            Flag currFlag;
            bool val = m_filterDict.TryGetValue(buttonType, out currFlag);
            // A button type with no entry reads as Ignore, the same as an unset filter.
            return val ? currFlag : Flag.Ignore;
        }

        public bool IsFlagEnabled(FilterButtonType buttonType)
        {
            Flag currFlag;
            bool val = m_filterDict.TryGetValue(buttonType, out currFlag);
            // Only On counts as enabled; Off and missing entries both give false.
            return val && currFlag == Flag.On;
        }

        /// <summary>
        /// True when every entry is Ignore, which also holds for an empty dictionary.
        /// </summary>
        public bool IsDefaultState()
        {
            bool isDefault = true;
            
            foreach (var filter in m_filterDict)
            {
                if (filter.Value != Flag.Ignore)
                {
                    isDefault = false;
                    break;
                }
            }

            return isDefault;
        }

        public void SetNextFlag(FilterButtonType buttonType)
        {
            // The indexer throws for a button type with no entry, so the type must come from the
            // constructor's keys or from Reset.
            Flag currFlag = m_filterDict[buttonType];
            Flag nextFlag = Flag.Ignore;

            switch (currFlag)
            {
                case Flag.Ignore:
                    // Cycles are Ignore→On→Off→Ignore for most buttons, Ignore→Off→Ignore for
                    // FullRoom, and Ignore→On→Ignore for Friends.
                    nextFlag = (buttonType == FilterButtonType.FullRoom) ? Flag.Off : Flag.On;
                    break;
                case Flag.On:
                    nextFlag = (buttonType == FilterButtonType.Friends) ? Flag.Ignore : Flag.Off;
                    break;
                case Flag.Off:
                    nextFlag = Flag.Ignore;
                    break;
            }

            m_filterDict[buttonType] = nextFlag;
        }

        public void Reset()
        {
            // Also adds keys for enum values that the constructor did not set.
            foreach (FilterButtonType flag in System.Enum.GetValues(typeof(FilterButtonType)))
            {
                m_filterDict[flag] = Flag.Ignore;
            }
        }

        public string GetIgnoredFilters()
        {
            m_sb.Clear();

            foreach (var flagInfo in m_ignoredFilterDict)
            {
                if(flagInfo.Value)
                {
                    // Appends the enum name followed by a comma, so the result ends in a comma,
                    // e.g. "DriftMode,Vote,"; it is empty if nothing was saved as Ignore.
                    m_sb.Append(flagInfo.Key);
                    m_sb.Append(",");
                }
            }

            return m_sb.ToString();
        }

        public void SaveFlag(FilterButtonType filterType)
        {
            m_ignoredFilterDict[filterType] = m_filterDict[filterType] == Flag.Ignore;

            // Stores this instance in the global prefs, so the stored object is this filter state
            // and not a copy of it.
            DependencyInjector.Resolve<GamePrefs>().globals.lobbyFilterState = this;
        }
    }
}
