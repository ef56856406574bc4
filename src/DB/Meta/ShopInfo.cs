using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DB.Meta
{
	// Shop prices of a car's parts that are not priced one by one: the wheels, by wheel group. The record id is
	// the car id.
	[Serializable]
	public class ShopInfo : IDBMeta
	{
		private List<int> m_wheelPrices = new List<int>();

		[XmlAttribute] public int id { get; set; }

		// price of a wheel of any group the list does not name
		[XmlAttribute] public int defaultWheelPrice { get; set; }

		// prices by wheel group index, "500 800 1200"
		[XmlAttribute("wheelPrices")]
		public string xmlWheelPrices
		{
			get => XML.XmlTools.ListIntToString(m_wheelPrices);
			set => m_wheelPrices = XML.XmlTools.StringToListInt(value);
		}

		public int GetWheelPrice(int groupIndex)
		{
			if (groupIndex >= 0 && groupIndex < m_wheelPrices.Count)
			{
				return m_wheelPrices[groupIndex];
			}
			return defaultWheelPrice;
		}
	}
}
