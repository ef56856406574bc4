/*
 * Holds per-controller details worked out once in the constructor: the Rewired controller, display
 * name, gamepad-family compatibility, user id, device type and vibration support. The controller
 * type and hardware identifier are read live from the wrapped controller on each access. Force
 * feedback starts disabled only for keyboard devices, and deviceData starts at -1.
 */
using System;
using Rewired;

namespace GameInput
{
	public class ControllerMetaInfo
	{
		public bool disableFFB = false;
		public int userId;

        public Controller rewiredController { get; private set; }

		public ControllerType rewiredType { get { return rewiredController.type; } }

        public String name { get; private set; }

		public string hardwareIdentifier { get { return rewiredController.hardwareIdentifier; } }

		public DeviceType deviceType { get; private set; }

		public int deviceData = -1;
		
		public bool isPS4PadCompatible { get; private set; }
		public bool isXboxCompatible { get; private set; }
		public bool isVibroSupport { get; private set; }

		public ControllerMetaInfo(Controller controller, string controllerName)
		{
            rewiredController = controller;
            name = controllerName;

			isPS4PadCompatible = InputManager.IsPS4PadCompatible (controller);
			isXboxCompatible = InputManager.IsXboxCompatible (controller);

            userId = InputManager.GetUserId(controller);

			deviceType = InputSettings.DeviceProfile.DetermineDeviceType(controller, controllerName);

			Joystick joystick = controller as Joystick;
			isVibroSupport = joystick != null && joystick.supportsVibration;

			deviceData = -1;

			disableFFB = deviceType == DeviceType.Keyboard;
		}

        public override string ToString()
        {
            return string.Format("{0}[{1}]", name, deviceType);
        }
	}
}
