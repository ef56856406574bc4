using System;
using UnityEngine;

namespace PrefsModels
{
	// The player's placement of a car camera (by the car and camera's identifier): offset, pitch and field of
	// view.
	[Serializable]
	public class CarCameraSettings
	{
		public string indentifier = string.Empty;
		public Vector3 offset;
		public float pitch;
		public float fov = 60f;

		public CarCameraSettings Copy()
		{
			return (CarCameraSettings)MemberwiseClone();
		}
	}
}
