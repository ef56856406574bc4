/*
 * Runs the freeride and dyno HUD, showing the current lap time rather than time left.
 */
using GameModes.RaceMode;
using UnityEngine;

namespace HUD
{
    public class UIRaceFreerideModeContext : UIRaceModeContext
    {
        private DriftRaceModeState m_state;

        protected override void OnActivate()
        {
            base.OnActivate();
            m_state = States.current as DriftRaceModeState;
        }

        protected override void Update()
        {
            base.Update();
            // The state is retried every frame until the current state is a DriftRaceModeState,
            // since it may not be one at activation.
            if (m_state == null)
            {
                m_state = States.current as DriftRaceModeState;
            }
        }

        private void LateUpdate()
        { 
            if (m_state != null)
            {
                SetTimer(m_state.currentLapTime);
                SetDriftPoints(m_state.currentDriftPoints);
                RefreshDriftPointAction(m_state.currentDriftPoints);
            }
        }
    }
}
