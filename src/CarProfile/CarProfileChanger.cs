/*
 * Maps a normalized phase in 0..1 to a car parameter value and back, using a small list of stored
 * values. The mode comes from the data. More than two values, or a boolean parameter, gives Fixed,
 * which picks one entry by index. A zero step gives Interpolated, a plain lerp between the first
 * and last value. Otherwise the mode is Discrete, which snaps the lerp to a grid spaced by step.
 * Parameter metadata is looked up through the dependency injector by parameterId, cached, and
 * replaced by a shared empty fallback when the lookup finds nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using System.ComponentModel;
using DB.Meta.CarProfile;

namespace CarProfile
{
	[Serializable]
	public class CarProfileChanger
	{
		/// <summary>
		/// Every instance whose lookup fails gets this same object, so changing it affects all of
		/// them.
		/// </summary>
		static CarProfileParameterMeta m_nullMeta = new CarProfileParameterMeta();

		[SerializeField]
		private List<float> m_values;

		[XmlAttribute]
		public int parameterId = 0;

		private CarProfileParameterMeta m_parameter = null;

		[XmlIgnore]
		public CarProfileParameterMeta parameter
		{
			get
			{
				// The metadata is resolved on the first read and cached; assigning through the
				// setter skips the lookup entirely.
				return ResolveParameter();
			}
			set
			{
				m_parameter = value;
			}
		}

		[XmlAttribute]
		[DefaultValue(1f)]
		public float multiplier = 1f;

		[XmlAttribute]
		[DefaultValue(0f)]
		public float shift = 0f;

		[XmlAttribute]
		[DefaultValue(0f)]
		public float step = 0f;

		[XmlAttribute]
		public float defaultValue = 0f;

		[XmlIgnore]
		public CarProfileChangerType changerType
		{
			get
			{
				// Exactly two values with a zero step falls through to Interpolated, so a
				// two-entry list is treated as a range, not as two choices.
				if (values.Count > 2 || parameter.isBool)
				{
					return CarProfileChangerType.Fixed;
				}

				if (step == 0f)
				{
					return CarProfileChangerType.Interpolated;
				}
				
				return CarProfileChangerType.Discrete;
			}
		}

		[XmlAttribute("values")]
		public float[] xmlValues
		{
			// The getter builds a new array and the setter replaces the whole list.
			get => values.ToArray();
			set => values = value.ToList();
		}

		[XmlIgnore]
		public List<float> values
		{
			get => m_values;
			set => m_values = value;
		}

		const int MAX_TORQUE_PARAMETER_ID = 28;

		public CarProfileChanger()
		{
			step = 0f;
			multiplier = 1f;
			shift = 0f;
			defaultValue = 0f;
			values = new List<float>();
			parameterId = 0;
		}

		public CarProfileChanger(float[] valuesArr, float defValue, int paramId, float mult, string units, string format)
		{
			step = 0f;
			multiplier = mult;
			shift = 0f;
			defaultValue = defValue;
			values = new List<float>(valuesArr);
			parameterId = paramId;
		}

		/// <summary>
		/// The shift is subtracted from the bounds and the default, so the stored range starts near
		/// zero. For example, min 100, max 500 and shift 100 store {0, 400} and a default of
		/// defValue - 100. EvaluateOriginalValue adds the shift back.
		/// </summary>
		public CarProfileChanger(float min, float max, float defValue, int paramId, float mult, string units, string format, float shift = 0f)
		{
			step = 0f;
			multiplier = mult;
			this.shift = shift;
			defaultValue = defValue - shift;
			values = new List<float>() { min - shift, max - shift };
			parameterId = paramId;
		}

		public CarProfileChanger(float min, float max, float defValue, int discreteStepsCount, int paramId, float mult, string units, string format)
		{
			multiplier = mult;
			shift = 0f;
			// A step count of zero or less is treated as 1. For example, min 0, max 10 and 4 steps
			// give a step of 2.5.
			step = (max - min) / (discreteStepsCount > 0 ? discreteStepsCount : 1);
			defaultValue = defValue;
			values = new List<float>() { min, max };
			parameterId = paramId;
		}

		private CarProfileParameterMeta ResolveParameter()
		{
			if (m_parameter == null)
			{
				m_parameter = DI.DependencyInjector.Resolve<DB.BaseModel>().GetById<CarProfileParameterMeta>(parameterId);
				if (m_parameter == null)
				{
					m_parameter = m_nullMeta;
				}
			}

			return m_parameter;
		}

		public float EvaluateValue(float phase, bool isPercent = false)
		{
			if (values.Count == 0)
			{
				return 0f;
			}

			// Out-of-range phases are clamped before any mode uses them, so index and lerp results
			// stay within the list.
			phase = Mathf.Clamp01(phase);

			switch(changerType)
			{
				case CarProfileChangerType.Fixed:
					// With three values and phase 0.4, the index is round(0.8) = 1, so the result
					// is values[1].
					return values[Mathf.RoundToInt(phase * (values.Count - 1))];

				case CarProfileChangerType.Discrete:
					if (step < float.Epsilon || isPercent)
					{
						return Mathf.Lerp(values[0], values[values.Count - 1], phase);
					}
					else
					{
						float rawValue = Mathf.Lerp(values[0], values[values.Count - 1], phase);
						// Rounds the lerped value to the grid aligned with values[0], then clamps
						// it to the range. For example, with {0, 10}, step 2.5 and phase 0.45, the
						// raw value is 4.5. (4.5 + 1.25) % 2.5 = 0.75, so 4.5 - 0.75 + 1.25 = 5.0.
						return Mathf.Clamp(rawValue - (rawValue + 0.5f * step) % step + (values[0] + 0.5f * step) % step, values[0], values[values.Count - 1]);
					}

				case CarProfileChangerType.Interpolated:
					return Mathf.Lerp(values[0], values[values.Count - 1], phase);

				default://same as constant
					return values[0];
			}
		}

		public float EvaluateOriginalValue(float phase, bool isPercent = false)
		{
			// Only Interpolated results get the shift added back. Fixed and Discrete values are
			// returned as stored.
			float res = EvaluateValue(phase, isPercent);
			if (changerType == CarProfileChangerType.Interpolated)
			{
				res += shift;
			}
			return res;
		}

		public float EvaluateOriginalValue(float phase, int roundDigits)
		{
			// This overload always evaluates with isPercent false, then rounds to roundDigits
			// decimal places.
			return (float)Math.Round(EvaluateOriginalValue(phase), roundDigits);
		}

		/// <summary>
		/// This is the inverse of EvaluateValue. It turns a parameter value into a phase in 0..1
		/// using the same mode choice.
		/// </summary>
		public float EvaluatePhase(float value, bool isPercent = false)
		{
			if (values.Count == 0)
			{
				return 0f;
			}

			CarProfileChangerType type = changerType;

			switch(type)
			{
				case CarProfileChangerType.Fixed:
					if (values.Count == 1)
					{
						return values[0];
					}
					else
					{
						int curIndex = 0;
						float curDistance = float.MaxValue;
						// The nearest entry wins and ties keep the earlier index because the
						// comparison is strict. For example, {1, 2, 4} with value 3.1 picks index
						// 2, giving phase 1.
						for (int i = 0; i < values.Count; i++)
						{
							float distance = Mathf.Abs(value - values[i]);
							if (distance < curDistance)
							{
								curDistance = distance;
								curIndex = i;
							}
						}
						return (float)curIndex / (values.Count - 1);
					}

				case CarProfileChangerType.Discrete:
					if (step < float.Epsilon || isPercent)
					{
						value = Mathf.Clamp(value, values[0], values[values.Count - 1]);
						float range = values[values.Count - 1] - values[0];
						// A zero-width range returns the midpoint phase 0.5.
						return range <= 0f ? 0.5f : (value - values[0]) / range;
					}
					else
					{
						float range = (values[values.Count - 1] - values[0]);
						if (range > 0f)
						{
							float curVal = values[0];
							float maxVal = values[values.Count - 1];
							float curDistance = float.MaxValue;
							float nearestDistance = 0f;
							// Walks the grid from the first value by step up to the last and keeps
							// the nearest point, with the lower one winning on a tie. For example,
							// {0, 10} with step 2.5 and value 6 picks 5, giving phase 0.5.
							while (curVal <= maxVal)
							{
								float distance = Mathf.Abs(value - curVal);
								if (distance < curDistance)
								{
									curDistance = distance;
									nearestDistance = curVal;
								}
								curVal += step;
							}
							return (nearestDistance - values[0]) / range;
						}
						// A zero-width range here returns 0, not the 0.5 used by the non-snapping
						// branch.
						return 0f;
					}

				case CarProfileChangerType.Interpolated:
					// Only this parameter id has its shift removed before mapping. For every other
					// id the incoming value is taken as already in the stored, shifted range.
					if (parameterId == MAX_TORQUE_PARAMETER_ID)
					{
						value -= shift;
					}
					value = Mathf.Clamp(value, values[0], values[values.Count - 1]);
					float proportion = values[values.Count - 1] - values[0];
					return proportion <= 0f ? 0.5f : (value - values[0]) / proportion;
				default://same as constant
					return values[0];
			}
		}

		/// <summary>
		/// Produces an independent value list. The cached metadata is copied only if it was already
		/// resolved; otherwise the copy resolves it again when first read.
		/// </summary>
		public CarProfileChanger Copy()
		{
			CarProfileChanger copy = new CarProfileChanger();

			copy.parameterId = parameterId;
			copy.multiplier = multiplier;
			copy.shift = shift;
			copy.step = step;
			copy.defaultValue = defaultValue;
			copy.values = values == null ? new List<float>() : new List<float>(values);
			copy.m_parameter = m_parameter?.Copy();

			return copy;
		}
	}
}
