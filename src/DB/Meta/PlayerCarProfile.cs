using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using CarProfile;
using CodeStage.AntiCheat.ObscuredTypes;
using DB.Meta.CarProfile;
using UnityEngine;

namespace DB.Meta
{
	// A setup of a car (Stock, Turbo, Racing, Drift, Ultimate): the car description it starts from (asset, a file
	// in Resources/Profiles), its price, and the dyno controllers the player may tune.
	[Serializable]
	public class PlayerCarProfile : IDBMeta, IDBCanCost
	{
		[SerializeField] private ObscuredInt m_cost;

		[XmlAttribute] public int id { get; set; }

		[XmlAttribute] public int carId { get; set; }

		[XmlAttribute] public string name { get; set; } = string.Empty;

		// the car description (Resources/Profiles/<asset>)
		[XmlAttribute] public string asset { get; set; } = string.Empty;

		[XmlAttribute]
		public int cost
		{
			get => m_cost;
			set => m_cost = value;
		}

		[XmlAttribute, DefaultValue(false)] public bool defaultLocked { get; set; }

		// the player level the setup opens at
		[XmlAttribute, DefaultValue(0)] public int requiredLevel { get; set; }

		public DynoInfo dynoInfo { get; set; } = new DynoInfo();

		public PlayerCarProfile Copy()
		{
			var copy = (PlayerCarProfile)MemberwiseClone();
			copy.m_cost = cost;
			copy.dynoInfo = dynoInfo?.Copy() ?? new DynoInfo();
			return copy;
		}

		// the tunable controllers of the setup
		[Serializable]
		public class DynoInfo
		{
			[XmlArray("controllers"), XmlArrayItem("controller")]
			public List<CarProfileController> controllers { get; set; } = new List<CarProfileController>();

			// the changer that sets the parameter, in a controller of the category; null when the setup has none
			public CarProfileChanger GetChanger(CarProfileControllerType controllerType, CarProfileParameterType parameterType)
			{
				foreach (CarProfileController controller in controllers)
				{
					if (controller?.changers == null || controller.type != controllerType)
					{
						continue;
					}
					foreach (CarProfileChanger changer in controller.changers)
					{
						if (changer != null && changer.parameter.type == parameterType)
						{
							return changer;
						}
					}
				}
				return null;
			}

			public DynoInfo Copy()
			{
				var copy = new DynoInfo();
				foreach (CarProfileController controller in controllers)
				{
					copy.controllers.Add(controller?.Copy());
				}
				return copy;
			}
		}
	}
}
