using System.Collections.Generic;
using UnityEngine;

namespace CarModelSystem
{
	// The tyre of a wheel: its renderers, and the customisation material (grip pattern, logo, sticker colours)
	// that is applied to them as soon as it is set.
	public class CarWheelTirePart : ICarPart
	{
		private ICarPartMaterial m_material;

		public readonly GameObject gameObject;
		public readonly List<Renderer> renderers = new List<Renderer>();

		public CarWheelTirePart(GameObject gameObject)
		{
			this.gameObject = gameObject;
			if (gameObject != null)
			{
				gameObject.GetComponentsInChildren(true, renderers);
			}
		}

		public ICarPartMaterial material
		{
			get => m_material;
			set
			{
				if (ReferenceEquals(m_material, value))
				{
					return;
				}
				m_material?.Dispose();
				m_material = value;
				m_material?.ApplyCustomize(this);
			}
		}

		public void ApplyColor(CarPaintColor color, TireStickerIndex index)
		{
			m_material?.ApplyColor(this, color, index);
		}
	}
}
