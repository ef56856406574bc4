/*
 * Drives the HUD for the drift race mode from the current DriftRaceModeState. Norms and best drift
 * points for the last track are loaded once on activation. Each frame, Update sets the timer from
 * the time left, shows the drift points and sets the cup level those points reach.
 */
using DB;
using DB.Meta;
using GameModes.RaceMode;
using Binding;
using UnityEngine;

namespace HUD
{
    public class UIRaceDriftModeContext : UIRaceModeContext
    {
        private DriftRaceModeState    m_raceModeState;
        [SerializeField] public UICapsResultContext m_capsResult;
        private StringProperty                      m_record = new StringProperty();
        private RaceResultNorm                      m_norms;
        
        protected override void OnActivate()
        {
            base.OnActivate();
            m_raceModeState = States.current as DriftRaceModeState;
            m_norms = UIUtils.GetLastNorms(m_gamePrefs.globals.lastTrackId);
            m_record.value = UIUtils.MakeViewBestDriftPoints(m_gamePrefs.globals.lastTrackId);

            if (m_capsResult && m_norms != null)
            {
                m_capsResult.SetInfo(m_norms, 0);
            }
            
            raceDpAction.IsAllowWrongWay = true;
        }

        protected override void Update()
        {
            base.Update();
            UpdateWrongWay();
            SetTimer(m_raceModeState.timeLeft);
            SetDriftPoints(m_raceModeState.currentDriftPoints);
            RefreshDriftPointAction(m_raceModeState.currentDriftPoints);
            
            if (m_capsResult && m_norms != null)
            {
                // GetCupIndex turns the running points into the cup level shown. The block runs
                // only when both the caps panel and the norms exist.
                int caps = m_norms.GetCupIndex(m_raceModeState.currentDriftPoints);
                m_capsResult.cupsLevel.value = caps;
            }
        }
    }
}
