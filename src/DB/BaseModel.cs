using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using DB.Meta;
using DI;
using UnityEngine;

namespace DB
{
	// The game database: tables of records (cars, setups, tracks, colours, norms...) and single records
	// (global settings, feature locks). The tables are read from the XML dictionaries in Resources/DB by
	// XMLDictionariesManager, the first time they are asked for.
	public class BaseModel
	{
		private const string WEB_STORE_PATH = "DB/WebStore";

		private readonly Dictionary<Type, IList> m_tables = new Dictionary<Type, IList>();
		private readonly Dictionary<Type, Dictionary<int, object>> m_indexes = new Dictionary<Type, Dictionary<int, object>>();
		private readonly Dictionary<Type, object> m_singles = new Dictionary<Type, object>();

		[Dependency] private XMLDictionariesManager m_dictionaries;

		private XMLDictionariesManager dictionaries => m_dictionaries ?? (m_dictionaries = DependencyInjector.Resolve<XMLDictionariesManager>());

		// a copy of the table: the callers may sort or filter it
		public List<T> QueryAll<T>() where T : class
		{
			return new List<T>(GetTable<T>());
		}

		public T GetById<T>(int id) where T : class
		{
			GetTable<T>();
			if (m_indexes.TryGetValue(typeof(T), out Dictionary<int, object> index) && index.TryGetValue(id, out object record))
			{
				return (T)record;
			}
			return null;
		}

		// the records whose column has the value; the predicate, when given, decides instead of the column
		public List<T> QueryRecordsByColumnValue<T>(string column, object value, Predicate<T> match = null) where T : class
		{
			var result = new List<T>();
			MemberInfo member = match == null ? FindMember(typeof(T), column) : null;
			foreach (T record in GetTable<T>())
			{
				if (match != null ? match(record) : Equals(ReadMember(member, record), value))
				{
					result.Add(record);
				}
			}
			return result;
		}

		public string GetNameById<T>(int id) where T : class
		{
			T record = GetById<T>(id);
			if (record == null)
			{
				return string.Empty;
			}
			return ReadMember(FindMember(typeof(T), "name"), record) as string ?? string.Empty;
		}

		public T GetSingle<T>() where T : class, new()
		{
			if (!m_singles.TryGetValue(typeof(T), out object single))
			{
				single = dictionaries.LoadSingle<T>() ?? new T();
				m_singles[typeof(T)] = single;
			}
			return (T)single;
		}

		// the cup norms of a race with the car, its setup and the track
		public RaceResultNorm GetNorms(int carId, int profileId, int trackId, RaceMode mode)
		{
			return Races.RaceNorms.Find(GetTable<RaceResultNorm>(), carId, profileId, trackId, mode);
		}

		public void SetTable<T>(List<T> records) where T : class
		{
			var table = new List<T>();
			var index = new Dictionary<int, object>();
			if (records != null)
			{
				foreach (T record in records)
				{
					if (record == null)
					{
						continue;
					}
					table.Add(record);
					if (record is IDBMeta meta)
					{
						if (index.ContainsKey(meta.id))
						{
							GameLog.Print(AlertLevel.Error, "DB", $"{typeof(T).Name}: the id {meta.id} is used twice; the first record is kept");
							continue;
						}
						index.Add(meta.id, record);
					}
				}
			}
			m_tables[typeof(T)] = table;
			m_indexes[typeof(T)] = index;
		}

		public bool IsTableLoaded(Type type)
		{
			return m_tables.ContainsKey(type);
		}

		// The store's price list (the web backend's answer, kept in Resources/DB/WebStore.xml): new prices of the
		// records that are sold, by table and id.
		public void ApplyWebStore()
		{
			var text = Resources.Load<TextAsset>(WEB_STORE_PATH);
			if (text == null)
			{
				return;
			}

			WebStore store;
			try
			{
				store = (WebStore)new XmlSerializer(typeof(WebStore)).Deserialize(new StringReader(text.text));
			}
			catch (Exception ex)
			{
				GameLog.Print(AlertLevel.Error, "DB", "The web store could not be read: " + ex.Message);
				return;
			}

			int applied = 0;
			foreach (WebStore.Price price in store.prices)
			{
				Type type = FindRecordType(price.table);
				if (type == null || !typeof(IDBCanCost).IsAssignableFrom(type))
				{
					GameLog.Print(AlertLevel.Warning, "DB", $"Web store: '{price.table}' is not a table of goods");
					continue;
				}
				GetTable(type);
				if (m_indexes[type].TryGetValue(price.id, out object record) && price.cost >= 0)
				{
					((IDBCanCost)record).cost = price.cost;
					applied++;
				}
			}
			GameLog.Print(AlertLevel.Notify, "DB", $"Web store applied: {applied} prices");
		}

		[XmlRoot("store")]
		public class WebStore
		{
			public class Price
			{
				[XmlAttribute] public string table;
				[XmlAttribute] public int id;
				[XmlAttribute] public int cost;
			}

			[XmlElement("price")]
			public List<Price> prices = new List<Price>();
		}

		private List<T> GetTable<T>() where T : class
		{
			return (List<T>)GetTable(typeof(T));
		}

		private IList GetTable(Type type)
		{
			if (!m_tables.TryGetValue(type, out IList table))
			{
				dictionaries.LoadTable(this, type);
				if (!m_tables.TryGetValue(type, out table))
				{
					table = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
					m_tables[type] = table;
					m_indexes[type] = new Dictionary<int, object>();
				}
			}
			return table;
		}

		private Type FindRecordType(string name)
		{
			foreach (Type type in m_tables.Keys)
			{
				if (type.Name == name)
				{
					return type;
				}
			}
			return XMLDictionariesManager.FindRecordType(name);
		}

		private static MemberInfo FindMember(Type type, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			return (MemberInfo)type.GetProperty(name, flags) ?? type.GetField(name, flags);
		}

		private static object ReadMember(MemberInfo member, object record)
		{
			switch (member)
			{
				case PropertyInfo property:
					return property.GetValue(record);
				case FieldInfo field:
					return field.GetValue(record);
			}
			return null;
		}
	}
}
