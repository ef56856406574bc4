namespace UI
{
	// The screen area over the garage that turns the garage camera with the mouse; disabled, it leaves the
	// camera to the screens above it.
	public class UICameraRotationContext : BaseContext
	{
		public CameraRotation cameraRotation => CameraRotation.instance;

		public bool disabled
		{
			get { return cameraRotation != null && cameraRotation.skipToRotateByMouse; }
			set
			{
				if (cameraRotation != null)
				{
					cameraRotation.skipToRotateByMouse = value;
				}
			}
		}
	}
}
