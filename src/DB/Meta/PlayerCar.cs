using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using CodeStage.AntiCheat.ObscuredTypes;
using GameOverlay;
using UnityEngine;

namespace DB.Meta
{
	// A car of the shop: its class (coinsFactor), price, locks (DLC, event, level through its class), default
	// colours and wheels, and the engine data for swaps.
	[Serializable]
	public class PlayerCar : IDBMeta, IDBCanCost
	{
		[SerializeField] private ObscuredInt m_cost;
		[SerializeField] private ObscuredFloat m_coinsFactor;
		private DLCCode? m_dlcCode;
		private GameEventCode? m_eventCode;
		private List<int> m_availableSwaps = new List<int>();
		private Color m_defaultColor = Color.white;
		private Color m_defaultSpecularColor = Color.white;
		private Color m_defaultDuoColor = Color.white;

		[XmlAttribute] public int id { get; set; }

		[XmlAttribute] public string name { get; set; } = string.Empty;

		[XmlAttribute, DefaultValue(true)] public bool enabled { get; set; } = true;

		// hidden from the catalogue and the network whatever the data says
		[XmlAttribute, DefaultValue(false)] public bool forcedDisable { get; set; }

		[XmlAttribute] public int sort { get; set; }

		// the car class (1..5); it also multiplies the race rewards
		[XmlAttribute]
		public float coinsFactor
		{
			get => m_coinsFactor;
			set => m_coinsFactor = value;
		}

		// price in coins
		[XmlAttribute]
		public int cost
		{
			get => m_cost;
			set => m_cost = value;
		}

		// a locked car must be bought (or comes with its DLC or event)
		[XmlAttribute, DefaultValue(false)] public bool defaultLocked { get; set; }

		[XmlAttribute, DefaultValue("")] public string dlc { get; set; } = string.Empty;

		[XmlAttribute("event"), DefaultValue("")] public string gameEvent { get; set; } = string.Empty;

		// catalogue picture (ui/catalog/<icon>)
		[XmlAttribute] public string icon { get; set; } = string.Empty;

		[XmlAttribute] public int defaultColorId { get; set; } = 1;

		[XmlIgnore]
		public Color defaultColor { get => m_defaultColor; set => m_defaultColor = value; }

		[XmlAttribute("defaultColor")]
		public string xmlDefaultColor
		{
			get => XML.XmlTools.ColorToString(m_defaultColor);
			set => m_defaultColor = XML.XmlTools.ParseColor(value) ?? Color.white;
		}

		[XmlIgnore]
		public Color defaultSpecularColor { get => m_defaultSpecularColor; set => m_defaultSpecularColor = value; }

		[XmlAttribute("defaultSpecularColor")]
		public string xmlDefaultSpecularColor
		{
			get => XML.XmlTools.ColorToString(m_defaultSpecularColor);
			set => m_defaultSpecularColor = XML.XmlTools.ParseColor(value) ?? Color.white;
		}

		[XmlIgnore]
		public Color defaultDuoColor { get => m_defaultDuoColor; set => m_defaultDuoColor = value; }

		[XmlAttribute("defaultDuoColor")]
		public string xmlDefaultDuoColor
		{
			get => XML.XmlTools.ColorToString(m_defaultDuoColor);
			set => m_defaultDuoColor = XML.XmlTools.ParseColor(value) ?? Color.white;
		}

		[XmlAttribute] public int defaultGlassColorId { get; set; } = 1;

		[XmlAttribute] public int defaultSmokeColorId { get; set; } = 1;

		// the wheel part the car comes with
		[XmlAttribute] public int defaultWheelId { get; set; }

		// native id of the empty bonnet part (the engine is seen through it); -1 when the car has none
		[XmlAttribute, DefaultValue(-1)] public int emptyBonnetId { get; set; } = -1;

		public DefaultColorsGroupMeta defaultWheelsColors { get; set; } = new DefaultColorsGroupMeta();

		// engine swaps
		[XmlAttribute, DefaultValue(false)] public bool enableSwaps { get; set; }

		[XmlIgnore]
		public List<int> availableSwaps { get => m_availableSwaps; set => m_availableSwaps = value ?? new List<int>(); }

		[XmlAttribute("availableSwaps"), DefaultValue("")]
		public string xmlAvailableSwaps
		{
			get => XML.XmlTools.ListIntToString(m_availableSwaps);
			set => m_availableSwaps = XML.XmlTools.StringToListInt(value);
		}

		[XmlAttribute] public string stockEnginePrefab { get; set; } = "stock";

		// kg of the stock engine (a swap changes the mass by the difference)
		[XmlAttribute] public float stockEngineWeight { get; set; } = 150f;

		[XmlAttribute, DefaultValue(false)] public bool isMidEngine { get; set; }

		[XmlAttribute, DefaultValue("")] public string midEngine { get; set; } = string.Empty;

		[XmlIgnore]
		public DLCCode dlcCode
		{
			get
			{
				if (m_dlcCode == null)
				{
					m_dlcCode = ParseCode(dlc, DLCCode.None);
				}
				return m_dlcCode.Value;
			}
		}

		[XmlIgnore]
		public GameEventCode eventCode
		{
			get
			{
				if (m_eventCode == null)
				{
					m_eventCode = ParseCode(gameEvent, GameEventCode.None);
				}
				return m_eventCode.Value;
			}
		}

		// the level lock of the car is the lock of its class
		public GameGlobalFeature AsGameFeature()
		{
			switch (Mathf.RoundToInt(coinsFactor))
			{
				case 1: return GameGlobalFeature.CarClass1;
				case 2: return GameGlobalFeature.CarClass2;
				case 3: return GameGlobalFeature.CarClass3;
				case 4: return GameGlobalFeature.CarClass4;
				case 5: return GameGlobalFeature.CarClass5;
			}
			return GameGlobalFeature.Unknown;
		}

		private T ParseCode<T>(string text, T none) where T : struct
		{
			if (string.IsNullOrEmpty(text))
			{
				return none;
			}
			if (Enum.TryParse(text, true, out T code))
			{
				return code;
			}
			GameLog.Print(AlertLevel.Error, "DB", $"PlayerCar {id}: unknown {typeof(T).Name} '{text}'");
			return none;
		}
	}
}
