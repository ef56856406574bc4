using System;
using UnityEngine;

namespace PrefsModels
{
	// The player's placement of a car camera (by the car and camera's identifier): offset, pitch and field of
	// view. Properties: the camera customization screen compares the settings by their public properties.
	[Serializable]
	public class CarCameraSettings
	{
		public string indentifier { get; set; } = string.Empty;
		public Vector3 offset { get; set; }
		public float pitch { get; set; }
		public float fov { get; set; } = 60f;

		public CarCameraSettings Copy()
		{
			return (CarCameraSettings)MemberwiseClone();
		}
	}
}
