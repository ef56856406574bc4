/*
 * Fills the bindable fields of a cup-limits panel from a race norm record. With no record the
 * panel is hidden. Otherwise it shows the gold, silver and bronze limits as text, flags
 * time-attack mode and stores the cup level.
 */
using Binding;
using Binding.Base;

public class UICapsResultContext : BaseBindingBehaviourTarget
{
	public readonly Property<bool> visible = new BoolProperty(false);

	public readonly Property<string> goldLimit = new StringProperty();

	public readonly Property<string> silverLimit = new StringProperty();

	public readonly Property<string> bronzeLimit = new StringProperty();

	/// <summary>
	/// Starts at 4, and 4 is also the fallback that SetInfo writes when the given cup index is
	/// below 1.
	/// </summary>
	public readonly Property<int> cupsLevel = new IntProperty(4);

	public readonly Property<bool> isTimeattack = new BoolProperty(false);

	public void SetInfo(global::DB.Meta.RaceResultNorm norms, int cupIndex)
	{
		visible.value = norms != null;
		// Returning early leaves the three limit strings and the cup level as a previous call set
		// them, so only the visibility changes.
		if (!visible.value)
		{
			return;
		}
		isTimeattack.value = norms.raceMode == RaceMode.TimeAttack;
		goldLimit.value = UIUtils.GetCupNormAsString(norms, UIUtils.ECup.First);
		silverLimit.value = UIUtils.GetCupNormAsString(norms, UIUtils.ECup.Second);
		bronzeLimit.value = UIUtils.GetCupNormAsString(norms, UIUtils.ECup.Third);
		cupsLevel.value = cupIndex;
		// For example, cupIndex 0 or -1 becomes 4, while cupIndex 2 is kept as 2.
		if (cupsLevel.value < 1)
		{
			cupsLevel.value = 4;
		}
	}
}
