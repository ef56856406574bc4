using UnityEngine;

namespace CarModelSystem
{
	// A paint of a car part: its colour and its paint material.
	public class CarPaintColor
	{
		public HSBColor color;
		public CarPaintType paintType;

		public CarPaintColor(HSBColor color, CarPaintType paintType = CarPaintType.Default)
		{
			this.color = color;
			this.paintType = paintType;
		}

		public Color ToColor()
		{
			return HSBColor.ToColor(color);
		}

		public override string ToString()
		{
			return $"{paintType} {ToColor()}";
		}
	}
}
