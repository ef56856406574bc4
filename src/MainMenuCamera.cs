/*
 * Moves the main menu camera between its free-rotating pose and a fixed lock pose given by
 * position and rotation. StartCamera remembers the current pose when starting from the free state,
 * then blends toward the lock pose with CameraRotation disabled. StopCamera blends back and
 * re-enables CameraRotation. Each call first stops any blend in progress, and state tells whether
 * a blend is running.
 */
using System.Collections;
using UnityEngine;

public class MainMenuCamera : MonoBehaviour
{
    public Vector3 position;
    public Vector3 rotation;

    public float speedLerp;

    /// <summary>
    /// ChangeState marks a blend in progress; Free and Lock are the two resting ends.
    /// </summary>
    enum MainMenuCamState { Free, ChangeState, Lock }
    MainMenuCamState state = MainMenuCamState.Free;

    private Vector3 m_startCameraPos;
    private Quaternion m_startCameraRot;

    private CameraRotation m_cameraRotation;

    private Quaternion m_rotationQuaternion;

    public bool disableProcess;

    public void StartCamera()
    {
        StopAllCoroutines();

        if (m_cameraRotation == null)
        {
            m_cameraRotation = GetComponent<CameraRotation>();
        }

        switch (state)
        {
            case MainMenuCamState.Free:
                // The return pose is captured only in the free state, so calling StartCamera
                // during a blend or from lock keeps the earlier free pose.
                if (m_cameraRotation != null)
                {
                    m_startCameraPos = transform.position;
                    m_startCameraRot = transform.rotation;
                }
                break;
            case MainMenuCamState.ChangeState:
                break;
            case MainMenuCamState.Lock:
                break;
            default:
                break;
        }

        StartCoroutine(StartLerpToLockPosition());

        m_rotationQuaternion = Quaternion.Euler(rotation);
    }

    public void StopCamera()
    {
        StopAllCoroutines();

        // From the free state there is nothing to return from.
        if (state != MainMenuCamState.Free)
        {
            StartCoroutine(StartLerpToFreePosition());
        }
    }
    IEnumerator StartLerpToFreePosition()
    {
        state = MainMenuCamState.ChangeState;

        float t = 0;

        // Runs for about one second of game time. Each frame moves speedLerp times the fixed
        // timestep of the remaining distance, e.g. 0.02 times 5 is 10%.
        while (t<1f)
        {
            t += Time.deltaTime;

            transform.position = Vector3.Lerp(transform.position, m_startCameraPos, Time.fixedDeltaTime * speedLerp);
            transform.rotation = Quaternion.Lerp(transform.rotation, m_startCameraRot, Time.fixedDeltaTime * speedLerp);

            yield return new WaitForEndOfFrame();
        }

        m_cameraRotation.enabled = true;
        state = MainMenuCamState.Free;
    }

    IEnumerator StartLerpToLockPosition()
    {
        state = MainMenuCamState.ChangeState;
        m_cameraRotation.enabled = false;

        float t = 0;

        while (t < 1f)
        {
            t += Time.deltaTime; 

            transform.position = Vector3.Lerp(transform.position, position, Time.fixedDeltaTime * speedLerp);
            transform.rotation = Quaternion.Lerp(transform.rotation, m_rotationQuaternion, Time.fixedDeltaTime * speedLerp);

            yield return new WaitForEndOfFrame();
        }
        state = MainMenuCamState.Lock;
    }
}
