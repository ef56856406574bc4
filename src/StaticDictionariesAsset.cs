using DI;
using UnityEngine;

// The asset with the static dictionaries of the game database. The build has no prebuilt asset, so its holder
// is filled from the database (the XML dictionaries) the first time it is asked for.
public class StaticDictionariesAsset : ScriptableObject
{
	[SerializeField] private StaticDictionariesHolder m_holder;

	public StaticDictionariesHolder holder
	{
		get
		{
			if (m_holder == null || m_holder.playerCars.Count == 0)
			{
				m_holder = StaticDictionariesHolder.FromModel(DependencyInjector.Resolve<DB.BaseModel>());
			}
			return m_holder;
		}
	}
}
