/*
 * Race HUD for time-attack mode. OnActivate takes the current TimeAttackRaceModeState and the
 * track's best time and norms. Update then pushes each frame's time left, lap time, penalty and a
 * cup level to the bound properties and the cups panel.
 */
using DB;
using DB.Meta;
using Binding;
using Binding.Base;
using SyncMultiplayer;
using UnityEngine;
using UnityEngine.UI;

namespace HUD
{
    public class UIRaceTimeModeContext : UIRaceModeContext
    {
        private Binding.StringProperty m_record = new Binding.StringProperty();
        private Binding.StringProperty m_time = new Binding.StringProperty();
        private Binding.StringProperty m_penalty = new Binding.StringProperty();
        private Binding.BoolProperty m_isPenaltyGrowing = new Binding.BoolProperty();

        [SerializeField]
        public UICapsResultContext m_capsResult;

        TimeAttackRaceModeState m_raceModeState;
        RaceResultNorm m_norms;

        protected override void OnActivate()
        {
            base.OnActivate();

            m_raceModeState = States.current as TimeAttackRaceModeState;
            m_norms = UIUtils.GetLastNorms(m_gamePrefs.globals.lastTrackId);
            m_record.value = UIUtils.MakeViewBestTimeAttackPoints(m_gamePrefs.globals.lastTrackId);

            // The cups panel starts at level 0 and is set up only when both the panel and norms
            // for the last track exist.
            if (m_capsResult && m_norms != null)
            {

                m_capsResult.SetInfo(m_norms, 0);
                m_capsResult.cupsLevel.value = 0;
            }
        }

        protected override void Update()
        {
            base.Update();

            UpdateWrongWay();

            // Update reads the state from OnActivate, so it relies on the current state being a
            // time-attack state.
            SetTimer(m_raceModeState.timeLeft);
            m_time.value = UIUtils.TimeToMSMString(m_raceModeState.currentLapTime);
            if (m_capsResult && m_norms != null)
            {
                if (m_raceModeState.currentLapTime != null)
                {
                    var t = m_raceModeState.currentLapTime.Value;
                    var l = 0;
                    // Each threshold the lap time has passed raises the level, and the last one
                    // passed wins. For example, with gold 60, silver 70, bronze 80 and a lap of
                    // 75, the level ends at 2.
                    if (m_norms.GetGoldTime() < t)
                        l = 1;
                    if (m_norms.GetSilverTime() < t)
                        l = 2;
                    if (m_norms.GetBronzeTime() < t)
                        l = 3;
                    m_capsResult.cupsLevel.value = l;

                }
            }
            m_isPenaltyGrowing.value = m_raceModeState.isPenaltyGrowing;
            m_penalty.value = UIUtils.TimeToMSMString(m_raceModeState.currentPenaltyTime);

        }
    }
}
