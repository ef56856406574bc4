/// <summary>
/// On/off settings item: NextValue sets on and PrevValue sets off, and the arrows point only toward
/// the other state, next when off and prev when on. The title is the localized on/off text.
/// StoreInitialValue keeps a copy that ReturnToInitialValue restores.
/// </summary>
public class ToggleListSettingsItem : BaseListSettingsItem {

	public bool value { get; set; }
	private bool m_InitialValue;

	//---------------------------------------------------------------------
	private void CheckSwitcher() {
		canNext = !value;
		canPrev = value;
	}
	//---------------------------------------------------------------------
	public override string GetCurrentValueTitle() {
		CheckSwitcher();
		return (value? LocalizationKeys.control_on: LocalizationKeys.control_off).Localized();
	}

	public override void NextValue() {
		value = true;
		CheckSwitcher();
		base.NextValue();
	}

	public override void PrevValue() {
		value = false;
		CheckSwitcher();
		base.PrevValue();
	}

	public override void StoreInitialValue()
	{
		m_InitialValue = value;
	}

	public override void ReturnToInitialValue()
	{
		value = m_InitialValue;
	}

	public bool GetInitialValue()
	{
		return m_InitialValue;
	}
}
