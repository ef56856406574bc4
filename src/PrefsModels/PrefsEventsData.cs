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

            return (halloweenLocksTracks == reservedPrefs.halloweenLocksTracks)
                   && (halloweenComplete == reservedPrefs.halloweenComplete);
        }

        public override void Reset()
        {
            base.Reset();
        }
    }
}
