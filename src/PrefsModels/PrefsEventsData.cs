/*
 * Keeps event progress and decides whether a reserve copy matches it. A reserve matches when its
 * Halloween track locks hold the same key/value pairs and its completion flag is equal.
 * pumpkinsCount is not compared, and a reserve of another type always counts as matching.
 */
using System.Collections.Generic;
using Server;
using Social.Quests;

namespace PrefsModels
{
    public class PrefsEventsData : BasePrefsModel
    {
        public int pumpkinsCount;
        public bool halloweenComplete;

        public Dictionary<int, int> halloweenLocksTracks = new Dictionary<int, int>();

        public PrefsEventsData()
        {
            halloweenLocksTracks.Clear();
        }

        public override void PostLoad()
        {
        }

        protected override bool CompareRecovePrefs(BasePrefsModel reserveModel)
        {
            if(!(reserveModel is PrefsEventsData reservedPrefs))
                return true;

            return SameTracks(halloweenLocksTracks, reservedPrefs.halloweenLocksTracks)
                   && (halloweenComplete == reservedPrefs.halloweenComplete);
        }

        /// <summary>
        /// The order of entries does not matter: the counts must be equal and each key of a must be
        /// in b with the same value. The same reference, including both null, is equal; a single
        /// null is not.
        /// </summary>
        private static bool SameTracks(Dictionary<int, int> a, Dictionary<int, int> b)
        {
            if (a == b)
                return true;
            if (a == null || b == null || a.Count != b.Count)
                return false;
            foreach (var pair in a)
            {
                if (!b.TryGetValue(pair.Key, out var value) || value != pair.Value)
                    return false;
            }
            return true;
        }

        public override void Reset()
        {
            base.Reset();
        }
    }
}
