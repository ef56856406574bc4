/*
 * Switches the customization camera between per-state Cinemachine virtual cameras, and falls back
 * to the CameraRotation camera when a state has none. Awake binds each preset to a child object
 * named after its state. CameraTo then looks up the preset, deactivates every bound virtual camera
 * and enables the chosen one. It also points that camera's VCamCustomSetting at the garage car,
 * whose view is fetched from the current game state's context on first need and cached.
 * currentPreset is updated only after activation, and ResetToRotation relies on that order.
 */
using System.Collections.Generic;
using Cinemachine;
using PelvaLix;
using Generic.Attributes;
using UnityEngine;

public class CustomCameraPresets : Singleton<CustomCameraPresets>
{
    private GarageCar3dViewContext m_car3dView;

    /// <summary>
    /// GetPreset uses Find, so when several entries share a stateType only the first is ever
    /// selected, although Awake binds them all.
    /// </summary>
    [ArrayElementTitle("stateType")] public List<CustomCameraPreset> presets;
    public Camera vinylPreviewCamera;
    
    private CameraRotation m_rotation;
    
    public CustomCameraPreset currentPreset { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        m_rotation = CameraRotation.instance;
        foreach (var preset in presets)
        {
            // A child must be named exactly as the enum value's ToString(); a preset with no such
            // child keeps whatever camera references it already had.
            Transform child = transform.Find(preset.stateType.ToString());

            if (child == null)
                continue;

            preset.virtualCamera = child.GetComponent<CinemachineVirtualCamera>();
            preset.customCamSetting = child.GetComponent<VCamCustomSetting>();
        }
    }

    private CustomCameraPreset GetPreset(CustomizationCameraPreset stateType)
    {
        CustomCameraPreset result = presets.Find(p => p.stateType == stateType);

        // An unknown state yields a fresh preset with no virtual camera, which
        // ActivateVirtualCamera turns into a return to the rotation camera.
        if (result == null)
        {
            result = new CustomCameraPreset();
        }

        return result;
    }

    private CustomizationCameraPreset GetCameraPreset(string presetName)
    {
        string lowerCaseName = presetName.ToLower();
        string[] names = System.Enum.GetNames(typeof(CustomizationCameraPreset));
        CustomizationCameraPreset cam = CustomizationCameraPreset.Chassis;

        for (int i = 0; i < names.Length; i++)
        {
            // The match ignores case, e.g. "chassis" selects Chassis. The matched name's position
            // in GetNames is cast to the enum, and a name with no match falls back to Chassis.
            if (names[i].ToLower() == lowerCaseName)
            {
                cam = (CustomizationCameraPreset)i;
                break;
            }
        }

        return cam;
    }

    private void DeactivateVirtualCamera()
    {
        foreach (var preset in presets)
        {
            if (preset.virtualCamera != null)
            {
                preset.virtualCamera.gameObject.SetActive(false);
            }
        }
    }

    private void ActivateVirtualCamera(CustomCameraPreset cameraPreset)
    {
        DeactivateVirtualCamera();

        // currentPreset still holds the outgoing preset here, so ResetToRotation starts the
        // rotation camera from that camera's view.
        if (cameraPreset.virtualCamera == null )
        {
            ResetToRotation();
            return;
        }

        m_rotation?.SetCustomVirtualCamera();

        cameraPreset.virtualCamera.gameObject.SetActive(true);

        if (m_car3dView== null)
        {
            var state = States.mainCurrent as BaseGameState;
            if (state != null)
            {
                var contextOwner = state.contextOwner;
                if (contextOwner != null)
                {
                    m_car3dView = contextOwner.Get<GarageCar3dViewContext>();
                }
            }
        }

        if (m_car3dView != null)
            cameraPreset.customCamSetting?.SetTarget((m_car3dView.GetRaceCar().pelvaLix));
    }
    
    public void ResetToRotation()
    {
        if (currentPreset?.virtualCamera != null)
        {
            CameraRotation.CalcDirectionAndElevation(currentPreset.virtualCamera.transform, out var sphCoord);
            m_rotation.SetDirectionAndElevation(sphCoord.direction, sphCoord.elevation);
            m_rotation.SetIdle();
        }
    }

    public void CameraTo(CustomizationCameraPreset stateType)
    {
        var preset = GetPreset(stateType);
        ActivateVirtualCamera(preset);
        currentPreset = preset;
    }
    
    public void CameraTo(string presetName)
    {
        CameraTo(GetCameraPreset(presetName));
    }
}
