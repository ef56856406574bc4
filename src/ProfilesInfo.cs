using System.Collections.Generic;

// The player's tuning of the car setups (saved with PrefsModels.CarSettingsModel and sent to the other players):
// by setup id, the dyno controllers the player has moved, as phases 0..1 of their sliders.
public class ProfilesInfo
{
	public Dictionary<int, Profile> profiles = new Dictionary<int, Profile>();

	public class Profile
	{
		// the setup (DB.Meta.PlayerCarProfile) id
		public int id;

		// controller name -> phase (0..1) of its slider
		public Dictionary<string, float> controllers = new Dictionary<string, float>();

		// controller name -> value the phase stands for (kept beside the phases in the save, see CarSettingsModel)
		public Dictionary<string, float> values = new Dictionary<string, float>();

		// saved with no controllers on purpose: the setup is used as it comes
		public bool forceDefault;

		private Profile()
		{
		}

		public Profile(int id)
		{
			this.id = id;
		}

		public void FixId(int newId)
		{
			id = newId;
		}

		public Profile Copy()
		{
			return new Profile(id)
			{
				controllers = new Dictionary<string, float>(controllers ?? new Dictionary<string, float>()),
				values = new Dictionary<string, float>(values ?? new Dictionary<string, float>()),
				forceDefault = forceDefault,
			};
		}
	}
}
