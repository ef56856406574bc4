/*
 * Keeps the global FMOD CameraView parameter in step with the camera. Initialize resolves the
 * parameter id once and subscribes to camera changes, and each change recomputes the value from
 * the current view and writes it to the Studio system. Initialize must run before any change can
 * be forwarded.
 */
using FMOD;
using FMOD.Studio;
using UnityEngine;
using FMODUnity;

public static class FMODPelvaLix
{
    private static FMOD.Studio.PARAMETER_ID m_cameraViewParameterId;

    private static bool m_cameraViewIsValid = true;

    public static void Initialize()
    {
        RESULT cameraViewGetResult = RuntimeManager.StudioSystem.getParameterDescriptionByName("CameraView", out PARAMETER_DESCRIPTION desc);

        if (cameraViewGetResult != RESULT.OK)
        {
            UnityEngine.Debug.LogError($"FMOD get parameter description CameraView failed: {cameraViewGetResult}");
            // A failed lookup disables all later writes instead of using an invalid id.
            m_cameraViewIsValid = false;
        }
        else
        {
            m_cameraViewParameterId = desc.id;
            m_cameraViewIsValid = true;
        }

        if (CameraSwitch.instance != null)
            CameraSwitch.instance.onCameraChanged += OnCameraChanged;
    }

    public static float GetCurrentCameraViewParamValue()
    {
        // Returns 1 when the target is not in an outside view and 0 for the front static view. It
        // returns 2 for any other outside view, or when there is no camera or no target car.
        if (CameraSwitch.instance == null || CameraSwitch.instance.targetRaceCar == null)
            return 2f;

        PelvaLix.Car targetCar = CameraSwitch.instance.targetRaceCar.pelvaLix;

        if (!CameraSwitch.instance.CheckForOutsideView(targetCar))
            return 1f;

        if (CameraSwitch.instance.CheckForFrontStaticView(targetCar))
            return 0f;

        return 2f;
    }

    private static void OnCameraChanged(CameraSwitch.ECameraType camType)
    {
        if (!m_cameraViewIsValid)
            return;

        // The camera type argument is ignored; the value is recomputed from the camera's current
        // state.
        float cameraID = GetCurrentCameraViewParamValue();

        RESULT cameraViewChangeResult = RuntimeManager.StudioSystem.setParameterByID(m_cameraViewParameterId, cameraID);

        if (cameraViewChangeResult != FMOD.RESULT.OK)
            UnityEngine.Debug.LogError($"FMOD set parameter CameraView failed: {cameraViewChangeResult}");
    }
}
