/*
 * Slider settings item that stores its position as a 0 to 1 fraction and derives the real value
 * within min and max from it.
 */
using UnityEngine;

public class TrackListSettingsItem : BaseListSettingsItem {
	public float normalizedValue { get; private set; }
	/// <summary>
	/// E.g. with min 0 and max 100, fraction 0.3 reads 30; setting 35 stores 0.35, and results
	/// outside the range are clamped to the ends.
	/// </summary>
	public float value { 
		get { return min + (max - min) * normalizedValue; } 
		set { normalizedValue = Mathf.Clamp01((value - min) / (max - min)); }
	} 
	public float min { get; private set; }
	public float max { get; private set; }
	public float step { get; private set; }
	public string format { get; private set; }
	private float m_initialValue;

	//--------------------------------------------
	public TrackListSettingsItem() {
		min = 0;
		max = 1;
		step = 0.1f;
		format = "{0}";
	}

	public TrackListSettingsItem(float min, float max, float step, string format = "{0:F0}") {
		this.min = min;
		this.max = max;
		this.step = step;
		this.format = format;
	}

	//--------------------------------------------
	public override string GetCurrentValueTitle() {
		return string.Format(format, value);
	}

	public override float GetTrackValue() {
		return normalizedValue;
	}

	/// <summary>
	/// The slider reads and writes the fraction directly, without the min and max conversion.
	/// </summary>
	public override void SetTrackValue(float newValue) {
		normalizedValue = newValue;
		OnChangeValue();
	}

	public override float GetMax() {
		return max;
	}

	public override float GetMin() {
		return min;
	}

	public override void OnChangeValue() {
		base.OnChangeValue();
	}

	/// <summary>
	/// Moves by step in real units, clamped by value's setter.
	/// </summary>
	public override void NextValue() {
		value += step;
		base.NextValue();
	}

	public override void PrevValue() {
		value -= step;
		base.PrevValue();
	}

	public override void StoreInitialValue()
	{
		m_initialValue = value;
	}

	public override void ReturnToInitialValue()
	{
		value = m_initialValue;
	}
}
