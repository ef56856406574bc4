// Stand-in for the PelvaLix car physics engine (PelvaLix): base of the scripts that ride on a car. While the script
// is enabled it asks OnEnableHandler whether it can work (again every frame until it says yes), then gets
// UpdateHandler every frame, and OnDisableHandler once when it is disabled after having worked.
using UnityEngine;

namespace PelvaLix
{
    public class BaseScript : MonoBehaviour
    {
        bool m_handlerActive;

        // true while the script works (OnEnableHandler said yes and it has not been disabled since)
        public bool isEnabled => m_handlerActive;

        protected virtual bool OnEnableHandler()
        {
            return true;
        }

        protected virtual void OnDisableHandler()
        {
        }

        protected virtual void UpdateHandler(float dt)
        {
        }

        protected void OnEnable()
        {
            m_handlerActive = OnEnableHandler();
        }

        protected void OnDisable()
        {
            if (!m_handlerActive)
                return;
            m_handlerActive = false;
            OnDisableHandler();
        }

        protected void Update()
        {
            if (!m_handlerActive)
            {
                m_handlerActive = OnEnableHandler();
                if (!m_handlerActive)
                    return;
            }
            UpdateHandler(Time.deltaTime);
        }
    }
}
