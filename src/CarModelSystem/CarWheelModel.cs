using System.Collections.Generic;
using UnityEngine;

namespace CarModelSystem
{
	// One wheel of the car model: its hub (the wheel's place on the car; its parent is the suspension knuckle that
	// the camber and toe turn), the parts mounted on it (rim, tyre, brake rotor and caliper) and their paints.
	public class CarWheelModel
	{
		private readonly Dictionary<TypeID, GameObject> m_parts = new Dictionary<TypeID, GameObject>();
		private readonly Dictionary<TypeID, CarPaintColor> m_paints = new Dictionary<TypeID, CarPaintColor>();

		public readonly CarWheelID id;
		public readonly Transform hub;

		public CarWheelModel(CarWheelID id, Transform hub)
		{
			this.id = id;
			this.hub = hub;
		}

		public bool isFront => (id & CarWheelID.F) != 0;

		public bool isLeft => id == CarWheelID.FL || id == CarWheelID.RL;

		public CarWheelTirePart tirePart { get; private set; }

		public GameObject GetPart(TypeID type)
		{
			m_parts.TryGetValue(type, out GameObject part);
			return part;
		}

		// mounts the part (an empty name takes it off); the tyre gets the customisation material
		public void SetPart(TypeID type, string name, ICarPartMaterial material)
		{
			GameObject old = GetPart(type);
			if (old != null)
			{
				if (old.name == name)
				{
					if (type == CarVisualManager.TireId && tirePart != null)
					{
						tirePart.material = material;
					}
					return;
				}
				if (type == CarVisualManager.TireId && tirePart != null)
				{
					tirePart.material = null;
					tirePart = null;
				}
				Object.Destroy(old);
				m_parts.Remove(type);
			}

			if (string.IsNullOrEmpty(name))
			{
				return;
			}

			GameObject part = CarModel.CreatePartObject(name, type, hub);
			m_parts[type] = part;
			if (m_paints.TryGetValue(type, out CarPaintColor paint))
			{
				CarModel.PaintObject(part, CarVisualManager.BodyColorMaterialNamePart, paint.ToColor());
			}
			if (type == CarVisualManager.TireId)
			{
				tirePart = new CarWheelTirePart(part);
				tirePart.material = material;
			}
		}

		public void SetPaint(TypeID type, CarPaintColor paint)
		{
			m_paints[type] = paint;
			GameObject part = GetPart(type);
			if (part != null)
			{
				CarModel.PaintObject(part, CarVisualManager.BodyColorMaterialNamePart, paint.ToColor());
			}
		}

		public void Clear()
		{
			if (tirePart != null)
			{
				tirePart.material = null;
				tirePart = null;
			}
			foreach (GameObject part in m_parts.Values)
			{
				if (part != null)
				{
					Object.Destroy(part);
				}
			}
			m_parts.Clear();
		}
	}
}
