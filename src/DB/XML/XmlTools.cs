using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace DB.XML
{
	// Conversions between the values of the database records and the text of their XML attributes.
	public static class XmlTools
	{
		// "1 2 3" (spaces, commas or semicolons between the numbers)
		public static List<int> StringToListInt(string value)
		{
			var list = new List<int>();
			if (string.IsNullOrEmpty(value))
			{
				return list;
			}
			foreach (string item in value.Split(new[] { ' ', ',', ';', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (int.TryParse(item, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
				{
					list.Add(number);
				}
			}
			return list;
		}

		public static string ListIntToString(IEnumerable<int> list)
		{
			if (list == null)
			{
				return string.Empty;
			}
			var builder = new StringBuilder();
			foreach (int item in list)
			{
				if (builder.Length > 0)
				{
					builder.Append(' ');
				}
				builder.Append(item.ToString(CultureInfo.InvariantCulture));
			}
			return builder.ToString();
		}

		// "#RRGGBB" or "#RRGGBBAA" (the '#' may be left out); null when the text is not a colour
		public static Color32? ParseColor(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			string hex = value.Trim();
			if (hex.StartsWith("#"))
			{
				hex = hex.Substring(1);
			}
			if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint rgba))
			{
				return null;
			}
			if (hex.Length == 6)
			{
				rgba = (rgba << 8) | 0xFF;
			}
			return new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
		}

		public static string ColorToString(Color32? color)
		{
			if (!color.HasValue)
			{
				return string.Empty;
			}
			Color32 c = color.Value;
			return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
		}

		public static string ColorToString(Color color)
		{
			return ColorToString((Color32)color);
		}

		public static string ColorToString(Color? color)
		{
			return color.HasValue ? ColorToString((Color32)color.Value) : string.Empty;
		}
	}
}
