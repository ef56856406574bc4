using Binding;
using Binding.Base;
using DB;
using LocalCaching.Model;
using UnityEngine;

// One setup on the setups screen: its name and price, whether it is the car's present setup, and its locks
// (bought or not, and the player level it opens at).
public class UISetupsItem : BaseBindingBehaviourTarget
{
	public readonly Property<string> title = new StringProperty();
	public readonly Property<string> price = new StringProperty();
	public readonly Property<bool> isCurrent = new BoolProperty(false);
	public readonly Property<bool> locked = new BoolProperty(false);
	public readonly Property<bool> lockedByLevel = new BoolProperty(false);
	public readonly Property<int> requiredLevel = new IntProperty(0);

	[SerializeField] private SoundSample m_hoverClip = SoundSample.HoverClip;

	private GamePrefs m_prefs;

	// a slot the car has no such setup for keeps a blank one
	public CarProfileProxy profile { get; private set; } = new CarProfileProxy(new DB.Meta.PlayerCarProfile { id = -1, carId = -1, name = string.Empty });

	public int priceValue => profile != null ? profile.cost : 0;

	// locked, and only the price stands between the player and the setup
	public bool canBeUnlocked => locked.value && !lockedByLevel.value;

	public void Init(GamePrefs prefs, BaseModel db, CarProfileProxy profileProxy)
	{
		m_prefs = prefs;
		profile = profileProxy;
		title.value = profileProxy.name;
		price.value = UIUtils.DigitsWithSeparate(profileProxy.cost);
		requiredLevel.value = profileProxy.requiredLevel;
	}

	public void Refresh(int currentProfileId)
	{
		if (profile == null || m_prefs == null)
		{
			return;
		}
		isCurrent.value = profile.id == currentProfileId;
		locked.value = m_prefs.locks.GetProfileLockState(profile.id);
		lockedByLevel.value = locked.value && m_prefs.playerProfile.level < profile.requiredLevel;
	}

	public void PlayHover()
	{
		SoundController.Play2DSound(m_hoverClip);
	}
}
