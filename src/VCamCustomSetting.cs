/*
 * Points the sibling Cinemachine virtual camera's Follow and LookAt at transforms found by tag or
 * name inside a given car's hierarchy.
 */
using PelvaLix;
using Cinemachine;
using UnityEngine;

[RequireComponent(typeof(CinemachineVirtualCamera))]
public class VCamCustomSetting : MonoBehaviour
{
    [SerializeField] private string m_followTargetTag;
    [SerializeField] private string m_followTargetName;
    [SerializeField] private string m_lookAtTargetTag;
    [SerializeField] private string m_lookAtTargetName;

    private CinemachineVirtualCamera m_virtualCamera;

    private void Awake()
    {
        m_virtualCamera = GetComponent<CinemachineVirtualCamera>();
    }

    public void SetTarget(Car target)
    {
        if (target != null)
        {
            Transform followTarget = null;
            Transform lookAtTarget = null;

            // Searches the car and all its descendants; a transform matches by tag when a tag is
            // configured, or by name ignoring case.
            Transform[] childs = target.GetComponentsInChildren<Transform>();
            foreach (var child in childs)
            {
                if (
                    (!string.IsNullOrEmpty(m_followTargetTag) && child.CompareTag(m_followTargetTag)) ||
                        child.name.Equals(m_followTargetName, System.StringComparison.OrdinalIgnoreCase)
                    )
                {
                    followTarget = child;
                    // The search stops early only when no look-at target is configured; otherwise
                    // it continues, and a later match replaces an earlier one.
                    if (string.IsNullOrEmpty(m_lookAtTargetTag) && string.IsNullOrEmpty(m_lookAtTargetName))
                    {
                        break;
                    }
                }

                if (
                    (!string.IsNullOrEmpty(m_lookAtTargetTag) && child.CompareTag(m_lookAtTargetTag)) ||
                        child.name.Equals(m_lookAtTargetName, System.StringComparison.OrdinalIgnoreCase)
                    )
                {
                    lookAtTarget = child;
                    if (string.IsNullOrEmpty(m_followTargetTag) && string.IsNullOrEmpty(m_followTargetName))
                    {
                        break;
                    }
                }
            }

            // A role with no match, or a null car, leaves the camera's existing Follow and LookAt
            // unchanged.
            if (followTarget != null)
            {
                m_virtualCamera.Follow = followTarget;
            }

            if (lookAtTarget != null)
            {
                m_virtualCamera.LookAt = lookAtTarget;
            }
        }
    }
}
