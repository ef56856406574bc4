/*
 * Drives the HUD for the Halloween event race mode from the current HalloweenEventState.
 * OnActivate loads the last track's result norms and best drift points and sets the cup display to
 * zero. Update then pushes the time left, the drift points and the cup index those points reach,
 * every frame.
 */
using Binding;
using DB;
using DB.Meta;
using GameModes.RaceMode;
using UnityEngine;
using static DB.CustomEventExtension;

namespace HUD
{
    public class UIRaceCustomEventModeContext : UIRaceModeContext
    {
        private StringProperty m_record = new StringProperty();

        [SerializeField] private UICapsResultContext m_capsResult;

        private HalloweenEventState m_raceModeState;
        private RaceResultNorm m_norms;

        protected override void OnActivate()
        {
            base.OnActivate();
            
            m_raceModeState = States.current as HalloweenEventState;
            m_norms = UIUtils.GetLastNorms(m_gamePrefs.globals.lastTrackId, null);
            m_record.value = UIUtils.MakeViewBestDriftPoints(m_gamePrefs.globals.lastTrackId);

            if (m_capsResult != null && m_norms != null)
            {
                m_capsResult.SetInfo(m_norms, 0);
            }
            
            raceDpAction.IsAllowWrongWay = true;
        }

        protected override void Update()
        {
            base.Update();
            UpdateWrongWay();
            // Requires the state current at activation to be a HalloweenEventState; the as cast
            // leaves the field null otherwise.
            SetTimer(m_raceModeState.timeLeft);
            SetDriftPoints(m_raceModeState.currentDriftPoints);
            RefreshDriftPointAction(m_raceModeState.currentDriftPoints);
            
            if (m_capsResult != null && m_norms != null)
            {
                int caps = m_norms.GetCupIndex(m_raceModeState.currentDriftPoints);
                m_capsResult.cupsLevel.value = caps;
            }
        }
    }
}
