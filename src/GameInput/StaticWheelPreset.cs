/*
 * Builds a fixed set of steering parameter values for a wheel preset. The constructor fills a
 * float list and an int list of type/value pairs according to the preset. Beginner and Pro set the
 * same four float and two int parameter types. Any other preset leaves both lists empty.
 */
using System.Collections.Generic;
using PelvaLix;
using UnityEngine;

namespace GameInput
{
	public class StaticWheelPreset
	{
		public WheelPresetType wheelPreset;

		/// <summary>
		/// Only the constructor adds to these lists. It does not check for duplicate parameter
		/// types.
		/// </summary>
		public List<ControlsSetup.FloatPair> floatParams = new List<ControlsSetup.FloatPair>();
		public List<ControlsSetup.IntPair> intParams = new List<ControlsSetup.IntPair>();

		public StaticWheelPreset(WheelPresetType wheelPreset)
		{
			this.wheelPreset = wheelPreset;
			if (wheelPreset == WheelPresetType.Beginner)
			{
				// For Beginner, drift is 3, and control factor and steer speed are 1, with steer
				// filter at 0.
				floatParams.Add(new ControlsSetup.FloatPair
				{
					paramType = ParamFloat.WheelDrift,
					value = 3f
				});
				floatParams.Add(new ControlsSetup.FloatPair
				{
					paramType = ParamFloat.MetariaWheelsControlFactor,
					value = 1f
				});
				floatParams.Add(new ControlsSetup.FloatPair
				{
					paramType = ParamFloat.MetariaSteerFilter,
					value = 0f
				});
				floatParams.Add(new ControlsSetup.FloatPair
				{
					paramType = ParamFloat.MetariaSteerSpeed,
					value = 1f
				});
				intParams.Add(new ControlsSetup.IntPair
				{
					paramType = ParamInt.MetariaSteerFilterMode,
					value = 1
				});
				intParams.Add(new ControlsSetup.IntPair
				{
					paramType = ParamInt.UISteerTapZone,
					value = 1
				});
			}
			else if (wheelPreset == WheelPresetType.Pro)
			{
				// Pro turns drift off and sets control factor, steer filter and steer speed all to
				// 0.5.
				floatParams.Add(new ControlsSetup.FloatPair
				{
					paramType = ParamFloat.WheelDrift,
					value = 0f
				});
				floatParams.Add(new ControlsSetup.FloatPair
				{
					paramType = ParamFloat.MetariaWheelsControlFactor,
					value = 0.5f
				});
				floatParams.Add(new ControlsSetup.FloatPair
				{
					paramType = ParamFloat.MetariaSteerFilter,
					value = 0.5f
				});
				floatParams.Add(new ControlsSetup.FloatPair
				{
					paramType = ParamFloat.MetariaSteerSpeed,
					value = 0.5f
				});
				// These int values are the same as Beginner's, so the two presets differ only in
				// their float values.
				intParams.Add(new ControlsSetup.IntPair
				{
					paramType = ParamInt.MetariaSteerFilterMode,
					value = 1
				});
				intParams.Add(new ControlsSetup.IntPair
				{
					paramType = ParamInt.UISteerTapZone,
					value = 1
				});
			}
		}
	}
}
