/*
 * Binds one element of a Rewired controller, such as a button or an axis, to an ActionType. The
 * abstract BindElement holds the bind's identity (device, element name and an optional resource
 * entry) and does the name matching. Each subclass reads its Rewired element in Update and keeps
 * the current and previous pressed state for edge detection. Apply then pushes the result into an
 * Action: button binds add ±1 and report press/release edges. Axis binds map the raw axis into
 * 0..1 against their min/max range and then into the action's range and curve. Update must run
 * before the edge queries and Apply in a frame.
 */
using System;
using UnityEngine;
using Rewired;
using SimpleJSON;

namespace GameInput
{
	public abstract class BindElement
	{
        /// <summary>
        /// Excluded from JSON, so the device link and resource link are not saved with the bind.
        /// </summary>
        [JsonIgnore]
		public ControllerMetaInfo deviceInfo;
        [JsonIgnore]
		public ActionElementResources.ElementActionResource elementActionResource;

		public ActionType bindedAction { get; set; }

		public string elementName { get; set; }

		/// <summary>
		/// Prefers the resource's NameBinding and falls back to the raw elementName when no
		/// resource is linked.
		/// </summary>
		[JsonIgnore]
		public string elementId
		{
			get
			{
				if (elementActionResource == null) return elementName;
				return elementActionResource.NameBinding;
			}
		}

        public override string ToString()
        {
            // Prints the name, then NameBinding and AltNameBinding in parentheses, then the
            // action. Without a resource the parentheses hold elementId (which equals elementName)
            // and ".".
            return string.Format("{0} ({2},{3}) -> {1}", elementName, bindedAction, elementActionResource!=null? elementActionResource.NameBinding : elementId,
				elementActionResource != null ? elementActionResource.AltNameBinding : ".");
        }

        /// <summary>
        /// With a resource, matching is left to the resource, which can accept more than one name;
        /// otherwise InputManager compares the names.
        /// </summary>
        public bool IsBindElementName(string otherElementName)
        {
			if (elementActionResource != null)
				return elementActionResource.IsBinding (otherElementName);
			else
				return InputManager.CompareControlElementName(elementName, otherElementName);
        }

		public void UpdateElementActionResource()
		{
			// Needs to run again whenever elementName changes, so that elementId and
			// IsBindElementName use the matching resource.
			elementActionResource = ActionElementResources.instance.FindElement(elementName);
		}

		public bool IsSystemAction()
		{
			return Action.IsSystemAction(bindedAction);
		}

		public abstract float GetValueAsFloat();
		public abstract float GetRAWValueAsFloat();
		public abstract bool IsHold();
		public abstract bool IsPressed();
		public abstract bool IsReleased();
		public abstract bool IsActive();
        public abstract float lastTimeValueChanged { get; }

		public abstract void Update();
		public abstract void Apply(Action action);

		public virtual bool IsEqualElement(BindElement element)
		{
			// Two binds match only when they hold the same deviceInfo object, compared by
			// reference, and either side recognises the other's name. Both directions are tried so
			// that a match through either side's resource counts.
			if (element != null && deviceInfo == element.deviceInfo) {
				if (IsBindElementName (element.elementName))
					return true;
				if (element.IsBindElementName (elementName))
					return true;
			}
			return false;
		}

		public virtual void Assign(BindElement action)
		{
			// The base class refuses Assign; each subclass overrides it and copies only from a
			// bind of its own kind.
			throw new System.Exception("InputElement: assign operation for the base classes not allowed!");
		}
	}

	public class BindButtonElement : BindElement
	{
		/// <summary>
		/// Positive gives +1 while held and Negative gives -1, so two buttons can drive the two
		/// halves of one Full action.
		/// </summary>
		public BindButtonType bindType = BindButtonType.Positive;
	
		private float m_value = 0.0f;

		private bool m_isPressed = false;
		private bool m_isPrevPressed = false;

		/// <summary>
		/// When set, holding Shift or Ctrl suppresses the pressed state, so modifier hotkeys don't
		/// also trigger this bind.
		/// </summary>
		private bool m_skipShiftCtrlButtons = false;

        [JsonIgnore]
		public Rewired.Controller.Button inputButton { get; set; }

        public override float lastTimeValueChanged { get { return inputButton == null ? 0 : (float)inputButton.lastTimeStateChanged; } }

        public BindButtonElement(string button, ActionType bindedAction, BindButtonType bindType = BindButtonType.Positive, bool skipShiftCtrlButtons = false)
		{
			inputButton = null;

			elementName = button;
			this.bindedAction = bindedAction;
			this.bindType = bindType;
			m_skipShiftCtrlButtons = skipShiftCtrlButtons;
		}
		
		public BindButtonElement() 
		{
			
		}
		
		public override float GetValueAsFloat()
		{
			return m_value;
		}

		public override float GetRAWValueAsFloat()
		{
			return m_value;
		}

		public override bool IsPressed()
		{
			return m_isPressed && !m_isPrevPressed;
		}

		public override bool IsHold()
		{
			return m_isPressed;
		}

		public override bool IsReleased()
		{
			return !m_isPressed && m_isPrevPressed;
		}

		public override bool IsActive()
		{
			// True for exactly one Update after a press and one after a release.
			return m_isPressed != m_isPrevPressed;
		}

		public override void Update()
		{
			m_isPrevPressed = m_isPressed;
			// inputButton must be set before Update is called.
			m_isPressed = inputButton.value;

			//hack for ctrl shift ingame hotkeys
			if (m_skipShiftCtrlButtons)
			{
				// check for shift and ctrl
				if (UnityEngine.Input.GetKey(KeyCode.LeftShift) || UnityEngine.Input.GetKey(KeyCode.RightShift) || UnityEngine.Input.GetKey(KeyCode.LeftControl) || UnityEngine.Input.GetKey(KeyCode.RightControl))
				{
					// Only the pressed state is forced off; m_value below still follows the raw
					// button, so Apply still adds its value.
					m_isPressed = false;
				}
			}

			if (inputButton.value) 
			{
				m_value = bindType == BindButtonType.Positive ? 1.0f : -1.0f;
			}
			else m_value = 0.0f;
		}
		
		public override void Apply(Action action)
		{
			// Additive, so several button binds on one action sum up, clamped by Action.value. The
			// flags are ORed with what other binds already set.
			action.value += m_value;
			action.pressed = action.pressed || IsPressed();
			action.released = action.released || IsReleased();
		}

		public override bool IsEqualElement(BindElement action)
		{
			// A button bind can equal only another button bind.
			return action is BindButtonElement && base.IsEqualElement(action);
		}

		public override void Assign(BindElement action)
		{
			BindButtonElement btn = action as BindButtonElement;
			if (btn != null)
			{
				// Copies only the identity (name, resource and device); this bind keeps its own
				// bindedAction, bindType and modifier setting.
				elementName = btn.elementName;
				elementActionResource = btn.elementActionResource;
				deviceInfo = btn.deviceInfo;
			}
		}
	}

	/// <summary>
	/// An axis bind that also holds a second stick axis, named by elementNameY, so the stick's
	/// direction can adjust the X result.
	/// </summary>
	public class BindAxisGamepadElement : BindAxisElement
	{
		[JsonIgnore]
		public Rewired.Controller.Axis inputAxisY;

		public string elementNameY;

		private float m_coeff;

		public BindAxisGamepadElement(string axisX, string axisY, float min, float max, bool invert, ActionType bindedAction) : base(axisX, min, max, invert, bindedAction)
		{
			inputAxisY = null;
			elementNameY = axisY;
		}

		public BindAxisGamepadElement() { }

		/// <summary>
		/// The X axis is read before the Y null check; without a Y axis nothing changes.
		/// </summary>
		void InterpolateStickValue()
		{
			float stickX = inputAxis.value;
			if (inputAxisY == null)
				return;
			float stickY = inputAxisY.value;
			Vector2 stickDir = new Vector2(stickX, stickY);
			// Folds the angle from the horizontal into 0..90 degrees. Directions within 5 degrees
			// of horizontal are left alone.
			float angle = Vector2.Angle(stickDir, Vector2.right);
			if (angle > 90f)
				angle = 180f - angle;
			if (angle < 5f) // dont corrent values near horizontal axis
				return;
			float absolutePower = Mathf.Clamp01(stickDir.sqrMagnitude);

			float telePosition = m_value > 0.5f ? 1 : -1; // in case of absolute active position is far left or far right corner - positionValue > 0.5f
			// in case absolute relative friction is higher
			telePosition = absolutePower > 0.95f && angle < 50f ? telePosition : 0f;

			float recoverySpeed = telePosition != 0f ? 0.5f : 4f; // in case of absolute neutral position the recovery speed much less
			// The coefficient eases toward the target at rate 0.5 per second when the target is
			// nonzero and 4 per second when it is 0. It is added to m_value, which stays clamped
			// to 0..1.
			m_coeff = Mathf.Lerp(m_coeff, telePosition, Time.deltaTime * recoverySpeed);
			m_value += m_coeff;
			m_value = Mathf.Clamp01(m_value);

		}

	}


	public class BindAxisElement : BindElement
	{
		/// <summary>
		/// Normalised axis position, 0..1, after Update.
		/// </summary>
		protected float m_value = 0.0f;
		/// <summary>
		/// Follows the raw axis slowly at 0.12 units per second in Update and jumps to the raw
		/// value whenever IsActive reports a change.
		/// </summary>
		protected float m_slideValue = 0.0f;
		protected bool m_isPressed = false;
		protected bool m_isPrevPressed = false;

        [JsonIgnore]
		public Rewired.Controller.Axis inputAxis { get; set; }

        public override float lastTimeValueChanged { get { return inputAxis == null ? 0 : (float)inputAxis.lastTimeValueChanged; } }

        public bool enabled { get; set; }

        public bool invert { get; set; }

        public float minValue { get; set; }

        public float maxValue { get; set; }


		public BindAxisElement(string axis, float min, float max, bool invert, ActionType bindedAction)
		{
			inputAxis = null;

			elementName = axis;
			this.invert = invert;
			minValue = min;
			maxValue = max;
			this.bindedAction = bindedAction;

			enabled = true;
		}
		
		public BindAxisElement()
		{
			invert = false;
			enabled = true;
		}
		
		public override float GetValueAsFloat()
		{
			return m_value;
		}
		
		public override float GetRAWValueAsFloat()
		{
			return inputAxis.value;
		}

		public override bool IsHold()
		{
			return m_isPressed;
		}

		public override bool IsPressed()
		{
			return m_isPressed && !m_isPrevPressed;
		}
		
		public override bool IsReleased()
		{
			return !m_isPressed && m_isPrevPressed;
		}

		public override bool IsActive()
		{
            // True only in the frame when Rewired recorded a change of the axis value, found by
            // exact equality with the unscaled time. It also snaps m_slideValue as a side effect.
            bool ret = inputAxis.lastTimeValueChanged == Rewired.ReInput.time.unscaledTime;
			if (ret)
			{
				m_slideValue = inputAxis.value;
			}
			return ret;
		}

		public override void Update()
		{
			float axisValue = inputAxis.value;
			m_slideValue = Mathf.MoveTowards (m_slideValue, axisValue, 0.12f * Time.deltaTime);
			
			// A mouse axis is treated as a rate: its clamped value is multiplied by deltaTime and
			// added to m_value, so moving the mouse shifts the position instead of setting it.
			// Pressed state is not tracked for the mouse.
			if (deviceInfo.rewiredType == ControllerType.Mouse) 
			{
				float value = minValue < maxValue ? Mathf.Clamp(axisValue, minValue, maxValue) : Mathf.Clamp(axisValue, maxValue, minValue);
				m_value = Mathf.Clamp01(m_value + value * Time.deltaTime);
			}
			else
			{
				//HACK! for other actions except steer
				float valueToClamp = axisValue;
				if (IsSystemAction ())	valueToClamp = inputAxis.value;
				
				// min may be greater than max for a reversed range, so the clamp bounds are
				// ordered first. The result is the distance from min as a fraction of the range.
				// Example with min -1 and max 1: a raw 0.5 gives 1.5/2 = 0.75, or 0.25 when
				// inverted. A zero-width range gives 0.
				float value = minValue < maxValue ? Mathf.Clamp(valueToClamp, minValue, maxValue) : Mathf.Clamp(valueToClamp, maxValue, minValue);
				float delta = Mathf.Abs(maxValue - minValue);
				float far = delta > 0 ? Mathf.Abs(value - minValue) / delta : 0f;

				m_value = Mathf.Clamp01(invert ? 1.0f - far : far);

				m_isPrevPressed = m_isPressed;
				// Hysteresis: pressed turns on above 0.8 and off below 0.6, and between the two it
				// keeps its previous state, so small jitter can't toggle it.
				if (m_value > 0.8f) m_isPressed = true;
				if (m_value < 0.6f) m_isPressed = false;
			}
		}

		public override void Apply(Action action)
		{
			float resultValue;
			if (action.valueType == ActionValueType.Full) 
			{
				// Maps 0..1 to -1..1 for Full actions, so 0.75 becomes 0.5, before the curve and
				// the setter's clamp. Unlike button binds this overwrites the value instead of
				// adding to it.
				resultValue = 2.0f * m_value - 1.0f;
			}
			else 
			{
				resultValue = m_value;
			}
			action.value = action.signalCurveAffector != null ? action.signalCurveAffector(resultValue) : resultValue;
			
			action.pressed = action.pressed || IsPressed();
			action.released = action.released || IsReleased();
		}

		//action is a type of Axis value :: Full, Half
		public float GetCurvedValue(Action action)
		{
			if (action.valueType == ActionValueType.Full)
			{
				// Returns the curved value back in 0..1 space: for Full, 0.75 becomes curve(0.5),
				// then (c + 1) / 2. Without a curve it returns m_value unchanged.
				return action.signalCurveAffector != null ? (0.5f * (action.signalCurveAffector.Invoke(2.0f * m_value - 1) + 1f)) : m_value;
			}
			else
			{
				return action.signalCurveAffector != null ? action.signalCurveAffector.Invoke(m_value) : m_value;
			}
		}

		public override bool IsEqualElement(BindElement action)
		{
			// Axis binds never compare equal, whatever their device or name.
			return false;
		}

		public override void Assign(BindElement action)
		{
			BindAxisElement axis = action as BindAxisElement;
			if (axis != null)
			{
				elementName = axis.elementName;
				elementActionResource = axis.elementActionResource;
				deviceInfo = axis.deviceInfo;
			}
		}
	}
}
