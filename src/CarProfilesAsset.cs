using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

// The car descriptions of the setups by name (the setup's asset). The build keeps them as XML files in
// Resources/Profiles; the asset reads a description the first time it is asked for and keeps it.
public class CarProfilesAsset : ScriptableObject
{
	private static CarProfilesAsset s_db;
	private static XmlSerializer s_serializer;

	private readonly Dictionary<string, BaseCar.Desc> m_descs = new Dictionary<string, BaseCar.Desc>();

	public static CarProfilesAsset LoadDB()
	{
		if (s_db == null)
		{
			s_db = CreateInstance<CarProfilesAsset>();
			s_db.name = "CarProfilesAsset";
		}
		return s_db;
	}

	// a copy of the named description; null when there is none
	public BaseCar.Desc Find(string descName)
	{
		if (string.IsNullOrEmpty(descName))
		{
			return null;
		}
		if (!m_descs.TryGetValue(descName, out BaseCar.Desc desc))
		{
			desc = Read(descName);
			m_descs[descName] = desc;
		}
		return desc?.Clone();
	}

	private static BaseCar.Desc Read(string descName)
	{
		string data = CarVisualManager.GetProfileData(descName);
		if (string.IsNullOrEmpty(data))
		{
			GameLog.Print(AlertLevel.Error, "System", $"CarProfilesAsset: no description '{descName}'");
			return null;
		}
		try
		{
			if (s_serializer == null)
			{
				s_serializer = new XmlSerializer(typeof(BaseCar.Desc));
			}
			var desc = (BaseCar.Desc)s_serializer.Deserialize(new StringReader(data));
			desc.Check(descName);
			return desc;
		}
		catch (Exception ex)
		{
			GameLog.Print(AlertLevel.Error, "System", $"CarProfilesAsset: description '{descName}' is broken: {ex.GetBaseException().Message}");
			return null;
		}
	}
}
