/*
 * Represents one logical game input, such as steering, a pedal, a gear or a menu command, whose
 * value and pressed/released flags are filled by the bind elements attached to it. Bind elements
 * write into the action through Apply, and the value setter clamps or thresholds what they write
 * according to the action's value type. A static table, built once from an attribute on each
 * ActionType member, answers whether an action type is a system action. GetActionDefines builds
 * the full set of actions, and the driving axes get response curves that read the current input
 * settings each time they run.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace GameInput
{
	public class Action
	{
		/// <summary>
		/// Indexed by the byte value of each ActionType, so the enum values must run from zero
		/// without gaps for every member to fit in an array sized to the member count.
		/// </summary>
		private static bool[] m_systemActions;

		public ActionType actionType;
		public ActionValueType valueType;

		public List<BindElement> activeBinds = new List<BindElement> ();
		public BindElement lastActiveBind = null;

		private float m_value = 0.0f;
		private bool m_pressed = false;
		private bool m_released = false;

		/// <summary>
		/// Optional shaping function that BindAxisElement.Apply runs on the value before storing
		/// it; when null the value passes through unchanged.
		/// </summary>
		public Func<float, float> signalCurveAffector;

		public static bool IsSystemAction(ActionType actionType)
		{
			// Plain lookup in the table that the static constructor filled, so no reflection runs
			// per call.
			return m_systemActions[(byte)actionType];
		}

		/// <summary>
		/// The static constructor runs before the first use of Action, so the table is ready before
		/// any IsSystemAction call.
		/// </summary>
		static Action()
		{
			CacheSystemActions();
		}

		static void CacheSystemActions()
		{
			var values = Enum.GetValues(typeof(ActionType));
			m_systemActions = new bool[values.Length];
			int index = 0;
			foreach (ActionType val in values) {
				// A member counts as a system action only when SystemActionAttribute is declared
				// directly on it.
				m_systemActions[(byte)val] = GetAttributeOfType<SystemActionAttribute>(val) != null;
				index++;
			}
		}

		public static T GetAttributeOfType<T>(Enum enumVal) where T : System.Attribute
		{
			// Finds the enum field by the value's name and returns the first attribute of type T
			// declared on it (inherit is false), or null when there is none.
			var memInfo = enumVal.GetType().GetMember(enumVal.ToString());
			object[] attributes = memInfo[0].GetCustomAttributes(typeof(T), false);
			return (attributes.Length > 0) ? (T)attributes[0] : null;
		}

		public float value 
		{
			get { return m_value; }
			set 
			{
				// Full clamps to -1..1, Half clamps to 0..1, and Button snaps to 0 below 0.01 and
				// to 1 otherwise, so 0.005 gives 0 and 0.3 gives 1. Because
				// BindButtonElement.Apply uses +=, each addition passes through this setter: on a
				// Full action a positive bind gives 0+1=1 and a negative bind then gives 1-1=0.
				// For an unknown value type the write is dropped.
				switch (valueType) {
				case ActionValueType.Full:	
					m_value = Mathf.Clamp(value, -1.0f, 1.0f);
					break;
				case ActionValueType.Half:
					m_value = Mathf.Clamp(value,  0.0f, 1.0f);
					break;
				case ActionValueType.Button:
					m_value = value < 0.01f ? 0.0f : 1.0f;
					break;
				default: break;
				}
			}
		}
		/// <summary>
		/// Pressed and released exclude each other: setting either one true clears the other, and
		/// setting it false leaves the other unchanged.
		/// </summary>
		public bool pressed 
		{ 
			get { return m_pressed; } 
			set 
			{ 
				m_pressed = value; 
				if (value) m_released = false; 
			} 
		}
		public bool released
		{ 
			get { return m_released; }
			set 
			{
				m_released = value; 
				if (value) m_pressed = false; 
			} 
		}

		/// <summary>
		/// Returns the action to a neutral state, so additive Apply calls start from zero rather
		/// than from the last result.
		/// </summary>
		public void Clear()
		{
			m_released = false;
			m_pressed = false;
			m_value = 0.0f;
		}

		public DeviceType GetLastDeviceType()
		{
			// Unknown until some bind has become the last active one.
			return (lastActiveBind != null) ? lastActiveBind.deviceInfo.deviceType : DeviceType.Unknown;
		}

		//Apply only one bind - if State == Active
		public void ApplyAxis()
		{
			// Scans the binds in list order. The first bind whose IsActive is true becomes
			// lastActiveBind and ends the scan, so binds after it are not asked this pass. This
			// matters because BindAxisElement.IsActive also snaps its slide value.
			bool anyActiveBindElement = false;
			
			List<BindElement> temp_activeBinds = activeBinds;
			int count = temp_activeBinds.Count;
			for (int i = 0; i < count; ++i)
			{
				BindElement be = temp_activeBinds[i];
				if (be.IsActive ())
				{
					anyActiveBindElement = true;
					lastActiveBind = be;
					break;
				}
				else if (be == lastActiveBind)
				{
					// An idle bind that was active before still counts, so an axis held still
					// keeps driving the action. The scan goes on in case a later bind has just
					// become active. If the old bind is no longer in the list and none is active,
					// nothing is applied and the action keeps its previous value.
					anyActiveBindElement = true;
				}
			}

			// Only axis binds are applied here; a button bind can become lastActiveBind but is not
			// applied by this method.
			if (anyActiveBindElement && lastActiveBind is BindAxisElement) lastActiveBind.Apply (this);
		}

		public static Action[] GetActionDefines()
		{
			// Reads InputManager.settings.Params on every call, so the curves pick up changed
			// settings without rebuilding the actions.
			Func<InputSettings.Parameters> CurveParams = () => { return InputManager.settings.Params; };

			// Each call creates fresh Action objects. Only Turn (dead zone plus linearity) and the
			// four pedals (linearity) get a curve; the Fly axes and all buttons pass values
			// through unchanged.
			return new Action[] {
				new Action() {actionType=ActionType.ErrorAction,valueType=ActionValueType.Button,},

				new Action() {actionType=ActionType.Turn,valueType=ActionValueType.Full,
					signalCurveAffector=(float x) => {return Action.GetUnlinearDeadzoneSignal(x, CurveParams().steeringLinearity, CurveParams().wheelParams.steeringDeadzone); },},
				
				new Action() {actionType=ActionType.Accelerate,valueType=ActionValueType.Half,
					signalCurveAffector=(float x) => {return Action.GetUnlinearSignal(x, CurveParams().accLinearity); },},
				
				new Action() {actionType=ActionType.Brake,valueType=ActionValueType.Half,
					signalCurveAffector=(float x) => {return Action.GetUnlinearSignal(x, CurveParams().brakeLinearity); },},
				
				new Action() {actionType=ActionType.Clutch,valueType=ActionValueType.Half,
					signalCurveAffector=(float x) => {return Action.GetUnlinearSignal(x, CurveParams().clutchLinearity); },},
				
				new Action() {actionType=ActionType.HandBrake,valueType=ActionValueType.Half,
					signalCurveAffector=(float x) => {return Action.GetUnlinearSignal(x, CurveParams().handbrakeLinearity); },},
				new Action() {actionType=ActionType.Flares, valueType=ActionValueType.Button,},

				new Action() {actionType=ActionType.NextCamera, valueType=ActionValueType.Button,},
				new Action() {actionType=ActionType.PrevCamera, valueType=ActionValueType.Button,},
				new Action() {actionType=ActionType.RearViewCamera, valueType=ActionValueType.Button,},
				new Action() {actionType=ActionType.RestartRace, valueType = ActionValueType.Button,},
				new Action() {actionType=ActionType.RespawnCar, valueType=ActionValueType.Button,},

				new Action() {actionType=ActionType.GearUp, valueType=ActionValueType.Button,},
				new Action() {actionType=ActionType.GearDown, valueType=ActionValueType.Button,},
				new Action() {actionType=ActionType.Gear1, valueType=ActionValueType.Button,},
				new Action() {actionType=ActionType.Gear2, valueType=ActionValueType.Button,},
				new Action() {actionType=ActionType.Gear3, valueType=ActionValueType.Button,},
				new Action() {actionType=ActionType.Gear4, valueType=ActionValueType.Button,},
				new Action() {actionType=ActionType.Gear5, valueType=ActionValueType.Button,},
				new Action() {actionType=ActionType.Gear6, valueType=ActionValueType.Button,},
				new Action() {actionType=ActionType.GearR, valueType=ActionValueType.Button,},

				new Action() {actionType=ActionType.VoteMap, valueType = ActionValueType.Button,},

				//Testing
				new Action() {actionType=ActionType.HideUI, valueType=ActionValueType.Button,},
				new Action() {actionType=ActionType.HideMouse, valueType=ActionValueType.Button,},
				new Action() {actionType = ActionType.HideDriver, valueType=ActionValueType.Button,},
				new Action() {actionType = ActionType.HideWheel, valueType=ActionValueType.Button,},

				//Navigation
				new Action() {actionType=ActionType.DPadUp, valueType = ActionValueType.Button,},
				new Action() {actionType=ActionType.DPadRight, valueType = ActionValueType.Button,},
				new Action() {actionType=ActionType.DPadDown, valueType = ActionValueType.Button,},
				new Action() {actionType=ActionType.DPadLeft, valueType = ActionValueType.Button,},

				new Action() {actionType=ActionType.InterfaceSelect, valueType = ActionValueType.Button,},

				new Action() {actionType=ActionType.FreeCamMode, valueType = ActionValueType.Button,},
				new Action() {actionType=ActionType.FreeCamView, valueType = ActionValueType.Button,},
				new Action() {actionType=ActionType.MenuLayerSeparator, valueType = ActionValueType.Button,},

				//Navigation [2] (new)
				new Action() {actionType = ActionType.NavNextPage, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavPrevPage, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavUp, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavDown, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavLeft, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavRight, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavCancelBtnB, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavSelectBtnA, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavMouseSelect, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavBack, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavStart, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavAdditional0BtnX, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavAdditional1BtnY, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavBtnExpand, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavDPadUp, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavDPadDown, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavDPadRight, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavDPadLeft, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavAdditionalPrevBtnL2, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavAdditionalNextBtnR2, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavAddUp, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavAddDown, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavAddRight, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavAddLeft, valueType = ActionValueType.Button,},

				new Action() {actionType = ActionType.RaceStats, valueType = ActionValueType.Button,},

				new Action() {actionType = ActionType.RaceJoin, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.RaceCreate, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.NavBtnExpandRight, valueType = ActionValueType.Button,},
				new Action() {actionType = ActionType.VoiceChat, valueType = ActionValueType.Button,},

				//Free camera
				new Action() {actionType = ActionType.FlyMovement, valueType = ActionValueType.Full,},
				new Action() {actionType = ActionType.FlyStrafe, valueType = ActionValueType.Full,},
				new Action() {actionType = ActionType.FlyRotationVertical, valueType = ActionValueType.Full,},
				new Action() {actionType = ActionType.FlyRotationHorizontal, valueType = ActionValueType.Full,},

				new Action() {actionType = ActionType.FlyHeightUp, valueType = ActionValueType.Half,},
				new Action() {actionType = ActionType.FlyHeightDown, valueType = ActionValueType.Half,},
				new Action() {actionType = ActionType.FlyTurboMode,  valueType = ActionValueType.Half,},
				new Action() {actionType = ActionType.FlyHideUI,  valueType = ActionValueType.Half,},
				new Action() {actionType = ActionType.FlyStatistics,  valueType = ActionValueType.Half,},
				new Action() {actionType = ActionType.FlyChangeFOV,  valueType = ActionValueType.Half,},
				new Action() {actionType = ActionType.FlyReset,  valueType = ActionValueType.Half,},
				new Action() {actionType = ActionType.NavReport, valueType = ActionValueType.Button,},
				
				new Action() {actionType = ActionType.Headlights, valueType=ActionValueType.Button,},
				new Action() {actionType = ActionType.Ignition, valueType=ActionValueType.Button,},
				new Action() {actionType = ActionType.Starter, valueType = ActionValueType.Button,},
			};
		}

		/// <summary>
		/// Blends a linear term with a signed square (value times its absolute value), so the sign
		/// is kept and linearity 1 gives a straight line. Example with value 0.5 and linearity
		/// 0.25: 0.125 + 0.25*0.75 = 0.3125. For inputs in -1..1 and linearity in 0..1 the result
		/// stays in -1..1.
		/// </summary>
		public static float GetUnlinearSignal(float value, float linearity)
		{
			return value * linearity + value * Mathf.Abs (value) * (1.0f - linearity);
		}

		/// <summary>
		/// Removes the dead zone, rescales the remainder to the full range, and then applies the
		/// same blend as GetUnlinearSignal. The squared part uses the original magnitude, not the
		/// rescaled one. Example with value -0.6, dead zone 0.2 and linearity 0.5: (0.6-0.2)*-1/0.8
		/// = -0.5, and the result is -0.25 + (-0.5*0.6*0.5) = -0.4. Any input inside the dead zone
		/// gives 0.
		/// </summary>
		public static float GetUnlinearDeadzoneSignal(float value, float linearity, float deadZone)
		{
			float sign;
			float absValue;
			if (value < 0f)
			{
				absValue = -value;
				sign = -1f;
			}
			else
			{
				absValue = value;
				sign = 1f;
			}

			// The cap keeps the divisor 1 - deadZone at 0.01 or more, so a dead zone of 1 or above
			// cannot divide by zero.
			if (deadZone > 0.99f) {
				deadZone = 0.99f;
			}

			value = Mathf.Max (absValue, deadZone);
			value = (value - deadZone) * sign / (1 - deadZone);
			return value * linearity + value * absValue * (1f - linearity);
		}

		/// <summary>
		/// Only GearUp and GearDown count; the direct gear selections Gear1 to GearR do not.
		/// </summary>
		public static bool IsGearChangeAction(ActionType actionType)
		{
			return actionType == ActionType.GearUp || actionType == ActionType.GearDown;
		}
	}
}
