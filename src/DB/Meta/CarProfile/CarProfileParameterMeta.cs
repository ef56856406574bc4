using System;
using System.ComponentModel;
using System.Xml.Serialization;
using CarProfile;

namespace DB.Meta.CarProfile
{
	// A car parameter that the setups change (a dyno slider): what it sets, its dyno category and order, and
	// how its value is shown.
	[Serializable]
	public class CarProfileParameterMeta : IDBMeta
	{
		[XmlAttribute] public int id { get; set; }

		[XmlAttribute] public CarProfileParameterType type { get; set; }

		[XmlAttribute] public CarProfileControllerType controllerType { get; set; }

		// order of the sliders in the category
		[XmlAttribute] public int sort { get; set; }

		// shown on the upper line of the dyno stand
		[XmlAttribute, DefaultValue(false)] public bool separated { get; set; }

		// a yes/no parameter (0 or 1)
		[XmlAttribute, DefaultValue(false)] public bool isBool { get; set; }

		// number format of the shown value ("F0", "F1", "F2")
		[XmlAttribute] public string format { get; set; } = "F0";

		// localisation suffix of the units ("none" for none)
		[XmlAttribute] public string units { get; set; } = "none";

		public CarProfileParameterMeta Copy()
		{
			return (CarProfileParameterMeta)MemberwiseClone();
		}
	}
}
