// The base of the game's car cameras (beside RearCamera): it keeps the camera's identifier, applies the field
// of view to the Camera under it, and helps subclasses find the focus point of their target car.
using UnityEngine;

namespace PelvaLix
{
    public class BaseCamera : MonoBehaviour
    {
        [SerializeField]
        protected string m_identifier = string.Empty;

        // set when the target changed: the next RefreshTargetIfNeeded looks for the focus point again
        protected bool needRefreshTarget;

        // names the camera in the saved camera settings
        public string identifier => string.IsNullOrEmpty(m_identifier) ? GetType().Name : m_identifier;

        public virtual void SetTarget(RaceCar target)
        {
            needRefreshTarget = true;
        }

        public virtual void SetFOV(float fov)
        {
            Camera view = GetComponentInChildren<Camera>(true);
            if (view != null)
                view.fieldOfView = fov;
        }

        // the next update jumps straight to the wanted pose instead of easing into it
        public virtual void ResetInterpolation()
        {
        }

        protected bool IsTargetValid(RaceCar target)
        {
            return target != null && target.isActiveAndEnabled && target.pelvaLix != null;
        }

        // after a target change: the focus becomes the first object with the tag under the current focus (the car),
        // or stays the car when none has it
        protected void RefreshTargetIfNeeded(ref Transform focus, string tag)
        {
            if (!needRefreshTarget)
                return;
            needRefreshTarget = false;
            if (focus == null || string.IsNullOrEmpty(tag) || tag == "Untagged")
                return;
            foreach (Transform child in focus.GetComponentsInChildren<Transform>(true))
            {
                if (child != focus && child.CompareTag(tag))
                {
                    focus = child;
                    return;
                }
            }
        }
    }
}
