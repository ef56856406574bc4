using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using DB;
using DB.Meta;
using DB.Meta.CarProfile;
using DI;
using UnityEngine;

// The game database's dictionaries: one XML file a record type in Resources/DB (DB/<TypeName>.xml, a <records>
// list of <TypeName .../> elements, or the single record for the single-record types). Initialize reads them
// all into the BaseModel at start-up; a table that is asked for before that is read at once.
public class XMLDictionariesManager
{
	public const string DB_FOLDER = "DB/";
	public const string TABLE_ROOT = "records";

	// the tables the game reads at start-up
	private static readonly Type[] s_tables =
	{
		typeof(PlayerCar),
		typeof(PlayerCarProfile),
		typeof(CarProfileParameterMeta),
		typeof(Track),
		typeof(CarColorMeta),
		typeof(GlassColorMeta),
		typeof(WheelRimColorMeta),
		typeof(WheelSpokeColorMeta),
		typeof(SmokeColorMeta),
		typeof(ShopInfo),
		typeof(RaceResultNorm),
	};

	[Dependency] private BaseModel m_model;

	private readonly Dictionary<Type, XmlSerializer> m_serializers = new Dictionary<Type, XmlSerializer>();

	public bool initialized { get; private set; }

	public void Initialize()
	{
		if (initialized)
		{
			return;
		}

		foreach (Type type in s_tables)
		{
			if (!m_model.IsTableLoaded(type))
			{
				LoadTable(m_model, type);
			}
		}
		m_model.GetSingle<GlobalGameSettings>();
		m_model.GetSingle<FeatuersLocksInfo>();

		initialized = true;
		GameLog.Print(AlertLevel.Notify, "DB", $"Dictionaries loaded: {m_model.QueryAll<PlayerCar>().Count} cars, " +
			$"{m_model.QueryAll<PlayerCarProfile>().Count} setups, {m_model.QueryAll<Track>().Count} tracks");
	}

	// reads the table of the record type into the model (an empty table when there is no file)
	public void LoadTable(BaseModel model, Type type)
	{
		MethodInfo method = typeof(XMLDictionariesManager).GetMethod(nameof(LoadTableOf), BindingFlags.Instance | BindingFlags.NonPublic);
		method.MakeGenericMethod(type).Invoke(this, new object[] { model });
	}

	private void LoadTableOf<T>(BaseModel model) where T : class
	{
		var records = new List<T>();
		var text = Resources.Load<TextAsset>(DB_FOLDER + typeof(T).Name);
		if (text != null)
		{
			try
			{
				records = (List<T>)GetSerializer(typeof(List<T>), TABLE_ROOT).Deserialize(new StringReader(text.text));
			}
			catch (Exception ex)
			{
				GameLog.Print(AlertLevel.Error, "DB", $"Dictionary {typeof(T).Name} is broken: {ex.GetBaseException().Message}");
			}
		}
		model.SetTable(records);
	}

	// the single record of its type, or null when there is no file
	public T LoadSingle<T>() where T : class
	{
		var text = Resources.Load<TextAsset>(DB_FOLDER + typeof(T).Name);
		if (text == null)
		{
			return null;
		}
		try
		{
			return (T)GetSerializer(typeof(T), typeof(T).Name).Deserialize(new StringReader(text.text));
		}
		catch (Exception ex)
		{
			GameLog.Print(AlertLevel.Error, "DB", $"Dictionary {typeof(T).Name} is broken: {ex.GetBaseException().Message}");
			return null;
		}
	}

	public static Type FindRecordType(string name)
	{
		foreach (Type type in s_tables)
		{
			if (type.Name == name)
			{
				return type;
			}
		}
		return null;
	}

	private XmlSerializer GetSerializer(Type type, string root)
	{
		if (!m_serializers.TryGetValue(type, out XmlSerializer serializer))
		{
			serializer = new XmlSerializer(type, new XmlRootAttribute(root));
			m_serializers[type] = serializer;
		}
		return serializer;
	}
}
