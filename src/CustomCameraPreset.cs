using System;
using Cinemachine;

// A camera preset of the garage customisation: the virtual camera that looks at a part of the car, and its
// follow/look-at settings (CustomCameraPresets finds both under the child named after the preset).
[Serializable]
public class CustomCameraPreset
{
	public CustomizationCameraPreset stateType = CustomizationCameraPreset.Garage;

	[NonSerialized] public CinemachineVirtualCamera virtualCamera;

	[NonSerialized] public VCamCustomSetting customCamSetting;
}
