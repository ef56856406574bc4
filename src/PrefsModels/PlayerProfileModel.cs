/*
 * Exposes the player's name, id, experience and level. Experience is stored in the shared globals
 * prefs, and level is worked out from it with an experience threshold table. Start has to run
 * first: it resolves the services, reads the table, hooks the globals' experience-changed event to
 * recompute the level and raise onPlayerExpChanged, then computes the level once. Load, Save,
 * Restore and MakeBackup are empty overrides, so this model keeps no data of its own.
 */
using System;
using System.Collections.ObjectModel;
using DI;
using DB;
using DB.Meta;
using GameOverlay;

namespace PrefsModels
{
	public class PlayerProfileModel : BasePrefsModel
	{
        public Action onPlayerExpChanged;
		
		GamePrefs m_prefs;
		BaseModel m_base;

        ReadOnlyCollection<int> m_expTableList;
        int m_nextLevelExp;
        int m_prevLevelExp;
        int m_prevLevel;

        public string name => Overlay.instance.player.nickName;

		public int exp
		{
			set { m_prefs.globals.playerExp = value; }
			get { return m_prefs.globals.playerExp; }
		}
        
		public PlayerId id => Overlay.playerId;

        public int nextLevelExp => m_nextLevelExp;
        public int prevLevelExp => m_prevLevelExp;

        public int level => m_level;

        int m_level;
        public override void Start()
        {
            m_prefs = DependencyInjector.Resolve<GamePrefs>();
            m_base = DependencyInjector.Resolve<BaseModel>();

            m_expTableList = m_base.GetSingle<GlobalGameSettings>().expTableList;

            m_prefs.globals.PlayerExpChanged += () => 
            {
                UpdatePlayerLevel();
                onPlayerExpChanged.Call();
            };

            UpdatePlayerLevel();
        }

        public override void Load()
        {
        }

        public override void Save()
        {
        }

        public override void Restore(string date)
        {
        }

        public override void MakeBackup(string date)
        {
        }

        /// <summary>
        /// Returns true when the reserve is not a PlayerProfileModel; otherwise the level must not
        /// have dropped and experience must match exactly.
        /// </summary>
        protected override bool CompareRecovePrefs(BasePrefsModel reserveModel)
        {
            PlayerProfileModel prevModel = reserveModel as PlayerProfileModel;
            if (prevModel == null)
                return true;

            return level >= prevModel.level
                && exp == prevModel.exp;
        }

        /// <summary>
        /// The stored notify level is capped at the current level. It returns early when nothing is
        /// new, when the free-content DLC is installed, or when the current state is not a
        /// BaseGameState. Otherwise it records the level and saves globals.
        /// </summary>
        public void UnlockNewLevelFeatures()
        {
            var player = level;
            var storaged = UnityEngine.Mathf.Min(m_prefs.globals.lastLevelNotify, level);
            if (player == storaged)
                return;

            if (Overlay.instance.IsDLCInstalled(DLCCode.FreeContent))
                return;

            if (States.current as BaseGameState == null)
                return;

            m_prefs.globals.lastLevelNotify = level;
            m_prefs.globals.Save();
        }

        /// <summary>
        /// m_prevLevel starts at 0, so the first call with a level of 1 or more sets the stats and
        /// both thresholds.
        /// </summary>
        void UpdatePlayerLevel()
        {
            m_level = GetLevel();
            if (m_level == m_prevLevel)
                return;

            StatsManager.TrySetMaxStat(StatsManager.EStats.ProfileLevel, m_level);
            ActivityFeedService.ProcessStory(ActivityFeedService.StoryType.LevelUnlocked, m_level);

            m_prevLevel = m_level;

            // With table [0, 100, 300] and level 2, next is 300 and prev is 100. At level 3, which
            // equals Count, both use the last entry, 300.
            m_nextLevelExp = m_level == m_expTableList.Count
                ? m_expTableList[m_expTableList.Count - 1]
                : m_expTableList[m_level];

            m_prevLevelExp = m_level == m_expTableList.Count
                ? m_expTableList[m_expTableList.Count - 1]
                : m_expTableList[m_level - 1];
        }

        /// <summary>
        /// Returns the index of the first threshold above exp. With [0, 100, 300], an exp of 150
        /// gives 2, and an exp of 300 or more gives Count, 3. A missing table gives 1.
        /// </summary>
        int GetLevel()
        {
            if (m_expTableList == null)
                return 1;

            int exp = this.exp;
            for (int i = 0; i < m_expTableList.Count; ++i)
            {
                if (m_expTableList[i] > exp)
                    return i;
            }

			return m_expTableList.Count;
		}
    }
}
