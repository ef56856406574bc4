using System;
using System.Collections.Generic;
using DB;
using DB.Meta;

// The static dictionaries of the game database in one object, as the StaticDictionariesAsset holds them.
// AssetOnlyMode says where the dictionaries come from: false, they are read from the XML dictionaries
// (Resources/DB, Resources/Profiles); true, from prebuilt assets (not shipped with this build).
[Serializable]
public class StaticDictionariesHolder
{
	public static bool AssetOnlyMode = false;

	public List<PlayerCar> playerCars = new List<PlayerCar>();

	// fills the holder from the database
	public static StaticDictionariesHolder FromModel(BaseModel model)
	{
		var holder = new StaticDictionariesHolder();
		holder.playerCars = model.QueryAll<PlayerCar>();
		return holder;
	}
}
