/*
 * Settings item that picks one entry from a list of objects, shown through ToString. Its prev and
 * next arrows are limited at both ends, and it keeps a stored index for cancel.
 */
using System.Collections.Generic;

public class SwitchListSettingsItem : BaseListSettingsItem {

	public readonly List<object> list = new List<object>();
	private int m_index;
	public int index {
		get { return m_index; } 
		// Out-of-range values are ignored, so stepping past either end leaves the index unchanged.
		set {
			if (value >= 0 && value < list.Count)
				m_index = value;
		}
	}
	public object selectedItem {
		get { return list.Count > 0 && m_index >= 0 && m_index < list.Count? list[m_index]: null; }
	}

	public bool isEnableToEditing {get; private set;} = true;

	private bool m_ignoreCheck;
	private int m_initialIndex;

	//--------------------------------------------------
	private void CheckSwitcher() {
		canNext = true;
		canPrev = true;
		if (list.Count == 0 || list.Count == 1) {
			index = 0;
			canNext = false;
			canPrev = false;
		} else if (index >= list.Count - 1) {
			index = list.Count - 1;
			canNext = false;
			canPrev = true;
		} else if (index <= 0) {
			index = 0;
			canNext = true;
			canPrev = false;
		}
	}

	/// <summary>
	/// Enables both arrows and stops GetCurrentValueTitle from recomputing them.
	/// </summary>
	public void ForceEnableNextElement() {
		canNext = true;
		canPrev = true;
		m_ignoreCheck = true;
	}

	//--------------------------------------------------
	public override string GetCurrentValueTitle() {
		if (!m_ignoreCheck && isEnableToEditing)
			CheckSwitcher();
		return list.Count > 0? list[index].ToString(): "N/A";
	}

	public override void NextValue() {
		if (!isEnableToEditing)
			return;
		index++;
		CheckSwitcher();
		base.NextValue();
	}

	public override void PrevValue() {
		if (!isEnableToEditing)
			return;
		index--;
		CheckSwitcher();
		base.PrevValue();
	}

	public override void StoreInitialValue()
	{
		m_initialIndex = m_index;
	}

	public override void ReturnToInitialValue()
	{
		index = m_initialIndex;
	}

	//--------------------------------------------
	public void SetBlockToEditing(bool value = true) {
		isEnableToEditing = !value;
		if (!isEnableToEditing) {
			canNext = false;
			canPrev = false;
		} else
			CheckSwitcher();
	}
}
