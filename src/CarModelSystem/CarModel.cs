using System;
using System.Collections.Generic;
using UnityEngine;
using VinylSystem;

namespace CarModelSystem
{
	// The visual model of a car: the body parts loaded by type (chassis, bonnet, bumpers, interior...), the four
	// wheels with their rims, tyres and brakes, the paints of all of them and the livery (vinyls). The art is not in
	// the build: a part is an object named after its prefab with a renderer whose materials carry the paint
	// (" - Paint") and glass (" - Glass ") colours. Parts that are not loaded at once arrive in the next frame;
	// IsLoading is true until then.
	public class CarModel : MonoBehaviour
	{
		public enum GlassType
		{
			Generic,
			FrontLight,
			RearLight,
		}

		private const string WRAP_MATERIAL_PROPERTY = "_VinylWrapMaterial";
		private const string GENERIC_MATERIAL_NAME_PART = " - Generic";

		// the materials of the suspension: arm, strut, spring
		private static readonly string[] s_suspensionMaterials = { " - Arm", " - Strut", " - Spring" };

		// the body slots of a car model
		private static readonly TypeID[] s_bodyTypes =
		{
			CarVisualManager.ChassisId, CarVisualManager.CageId, CarVisualManager.BumperFrontId, CarVisualManager.BumperRearId,
			CarVisualManager.SkirtsId, CarVisualManager.DoorsId, CarVisualManager.RoofId, CarVisualManager.MirrorsId,
			CarVisualManager.BonnetId, CarVisualManager.TrunkId, CarVisualManager.SpoilerId, CarVisualManager.LightsFrontId,
			CarVisualManager.LightsRearId, CarVisualManager.InteriorId, CarVisualManager.SeatLeftId, CarVisualManager.SeatRightId,
			CarVisualManager.SteeringWheelId, CarVisualManager.HandbrakeId, CarVisualManager.ShifterId,
		};

		private readonly Dictionary<TypeID, GameObject> m_parts = new Dictionary<TypeID, GameObject>();
		private readonly Dictionary<TypeID, string> m_pendingParts = new Dictionary<TypeID, string>();
		private readonly Dictionary<TypeID, CarPaintColor> m_bodyPaints = new Dictionary<TypeID, CarPaintColor>();
		private readonly Dictionary<TypeID, CarPaintColor> m_interiorPaints = new Dictionary<TypeID, CarPaintColor>();
		private readonly Dictionary<GlassType, CarPaintColor> m_glassPaints = new Dictionary<GlassType, CarPaintColor>();
		// the colours of the suspension's materials, by their index
		private readonly Dictionary<int, Color> m_suspensionPaints = new Dictionary<int, Color>();

		private Transform m_skeleton;
		private CarWheelModel[] m_wheels = new CarWheelModel[0];
		private Livery m_livery;
		private CarPaintColor m_genericPaint;

		// the model is taken apart (the car is destroyed)
		public event Action onDispose;

		// the root of the model's parts
		public Transform skeleton
		{
			get
			{
				if (m_skeleton == null)
				{
					m_skeleton = new GameObject("skeleton").transform;
					m_skeleton.SetParent(transform, false);
				}
				return m_skeleton;
			}
		}

		public CarWheelModel[] carWheels => m_wheels;

		public Livery livery => m_livery ?? (m_livery = new Livery(skeleton));

		// the wheels of the model: one hub a wheel, front left, front right, rear left, rear right
		public void InitWheels(Transform frontLeft, Transform frontRight, Transform rearLeft, Transform rearRight)
		{
			foreach (CarWheelModel wheel in m_wheels)
			{
				wheel.Clear();
			}
			m_wheels = new[]
			{
				new CarWheelModel(CarWheelID.FL, frontLeft),
				new CarWheelModel(CarWheelID.FR, frontRight),
				new CarWheelModel(CarWheelID.RL, rearLeft),
				new CarWheelModel(CarWheelID.RR, rearRight),
			};
		}

		public bool IsLoading()
		{
			return m_pendingParts.Count > 0;
		}

		public IEnumerable<TypeID> GetPartTypes()
		{
			var types = new List<TypeID>(s_bodyTypes);
			foreach (TypeID type in m_parts.Keys)
			{
				if (!types.Contains(type))
				{
					types.Add(type);
				}
			}
			return types;
		}

		public GameObject GetPart(TypeID type)
		{
			m_parts.TryGetValue(type, out GameObject part);
			return part;
		}

		// the prefab name of the part of the type, null when there is none
		public string GetPartName(TypeID type)
		{
			if (m_pendingParts.TryGetValue(type, out string pending))
			{
				return pending;
			}
			GameObject part = GetPart(type);
			return part != null ? part.name : null;
		}

		// loads the part of the type (an empty name takes the type's part off); instant loads it now, otherwise it
		// arrives in the next frame
		public void LoadPart(TypeID type, string name, bool instant)
		{
			if (type.isEmpty)
			{
				return;
			}
			if (instant || string.IsNullOrEmpty(name))
			{
				m_pendingParts.Remove(type);
				MountPart(type, name);
				return;
			}
			if (GetPartName(type) == name)
			{
				return;
			}
			m_pendingParts[type] = name;
		}

		// mounts the part on the wheels (rim, tyre, brake rotor or caliper)
		public void LoadWheel(CarWheelID wheels, TypeID type, string name, ICarPartMaterial material)
		{
			foreach (CarWheelModel wheel in m_wheels)
			{
				if ((wheels & wheel.id) == wheel.id)
				{
					wheel.SetPart(type, name, material);
				}
			}
		}

		public void ApplyVinylTextures()
		{
			if (m_livery != null && m_livery.layersCount > 0)
			{
				m_livery.MarkDirty();
			}
		}

		// shows another wrap texture than the livery's (a reported livery is hidden this way)
		public void OverrideVinylWrapTexture(Texture texture)
		{
			SetOnMaterials(CarVisualManager.BodyColorMaterialNamePart, material => material.SetTexture(Livery.WRAP_TEXTURE_PROPERTY, texture));
		}

		public void OverrideVinylWrapTexture(Texture materialTexture, Texture texture)
		{
			SetOnMaterials(CarVisualManager.BodyColorMaterialNamePart, material =>
			{
				material.SetTexture(WRAP_MATERIAL_PROPERTY, materialTexture);
				material.SetTexture(Livery.WRAP_TEXTURE_PROPERTY, texture);
			});
		}

		// the paint of the parts that take the car's generic colour (the ramp, under the body)
		public void SetGenericPaintColor(HSBColor color)
		{
			m_genericPaint = new CarPaintColor(color);
			SetOnMaterials(GENERIC_MATERIAL_NAME_PART, material => material.color = m_genericPaint.ToColor());
		}

		public void SetBodyPartPaint(HSBColor color, CarPaintType type, TypeID partType)
		{
			var paint = new CarPaintColor(color, type);
			m_bodyPaints[partType] = paint;
			PaintObject(GetPart(partType), CarVisualManager.BodyColorMaterialNamePart, paint.ToColor());
		}

		// materialType: the interior part (seat, steering wheel...), typeId: which of its materials
		public void SetInteriorPaint(HSBColor color, CarPaintType type, TypeID materialType, TypeID typeId)
		{
			var paint = new CarPaintColor(color, type);
			m_interiorPaints[new TypeID(materialType.name + "/" + typeId.name)] = paint;
			PaintObject(GetPart(materialType), " - " + typeId.name, paint.ToColor());
		}

		public void SetWheelPaint(HSBColor color, CarPaintType type, TypeID partType, CarWheelID wheels)
		{
			var paint = new CarPaintColor(color, type);
			foreach (CarWheelModel wheel in m_wheels)
			{
				if ((wheels & wheel.id) == wheel.id)
				{
					wheel.SetPaint(partType, paint);
				}
			}
		}

		public void SetTireStickerPaint(HSBColor color, TireStickerIndex index)
		{
			var paint = new CarPaintColor(color);
			foreach (CarWheelModel wheel in m_wheels)
			{
				wheel.tirePart?.ApplyColor(paint, index);
			}
		}

		// index: 0 arm, 1 strut, 2 spring (typeId suspension), or the brake caliper
		public void SetSuspensionPaint(HSBColor color, int index, TypeID typeId)
		{
			if (typeId == CarVisualManager.BrakeCaliperId)
			{
				SetWheelPaint(color, CarPaintType.Default, typeId, CarWheelID.F_AND_R);
				return;
			}
			index = Mathf.Clamp(index, 0, s_suspensionMaterials.Length - 1);
			m_suspensionPaints[index] = HSBColor.ToColor(color);
			PaintObject(GetPart(typeId), s_suspensionMaterials[index], m_suspensionPaints[index]);
		}

		public void SetGlassPaint(HSBColor color, CarPaintType type, TypeID typeId, GlassType glassType)
		{
			var paint = new CarPaintColor(color, type);
			m_glassPaints[glassType] = paint;
			PaintObject(GetPart(GlassOwner(glassType)), CarVisualManager.GlassColorMaterialNamePart, paint.ToColor());
		}

		private void Update()
		{
			if (m_pendingParts.Count == 0)
			{
				return;
			}
			foreach (KeyValuePair<TypeID, string> pending in new List<KeyValuePair<TypeID, string>>(m_pendingParts))
			{
				MountPart(pending.Key, pending.Value);
			}
			m_pendingParts.Clear();
			ApplyVinylTextures();
		}

		private void OnDestroy()
		{
			foreach (CarWheelModel wheel in m_wheels)
			{
				wheel.Clear();
			}
			onDispose?.Invoke();
			onDispose = null;
		}

		private void MountPart(TypeID type, string name)
		{
			GameObject old = GetPart(type);
			if (old != null)
			{
				if (old.name == name)
				{
					return;
				}
				Destroy(old);
				m_parts.Remove(type);
			}
			if (string.IsNullOrEmpty(name))
			{
				return;
			}

			GameObject part = CreatePartObject(name, type, skeleton);
			m_parts[type] = part;
			ReapplyPaints(type, part);
		}

		// a part put on the model takes the paints set for its type before it came
		private void ReapplyPaints(TypeID type, GameObject part)
		{
			if (m_bodyPaints.TryGetValue(type, out CarPaintColor paint))
			{
				PaintObject(part, CarVisualManager.BodyColorMaterialNamePart, paint.ToColor());
			}
			foreach (KeyValuePair<GlassType, CarPaintColor> glass in m_glassPaints)
			{
				if (GlassOwner(glass.Key) == type)
				{
					PaintObject(part, CarVisualManager.GlassColorMaterialNamePart, glass.Value.ToColor());
				}
			}
			if (type == CarVisualManager.SuspensionId)
			{
				foreach (KeyValuePair<int, Color> suspension in m_suspensionPaints)
				{
					PaintObject(part, s_suspensionMaterials[suspension.Key], suspension.Value);
				}
			}
			foreach (KeyValuePair<TypeID, CarPaintColor> interior in m_interiorPaints)
			{
				string[] key = interior.Key.name.Split('/');
				if (key.Length == 2 && new TypeID(key[0]) == type)
				{
					PaintObject(part, " - " + key[1], interior.Value.ToColor());
				}
			}
		}

		private static TypeID GlassOwner(GlassType glassType)
		{
			return glassType == GlassType.FrontLight ? CarVisualManager.LightsFrontId
				: glassType == GlassType.RearLight ? CarVisualManager.LightsRearId : CarVisualManager.ChassisId;
		}

		// the object of a part: named after its prefab, with the paint and glass materials of its type; a mod part
		// (named by the path of its file) carries the model read from the file
		internal static GameObject CreatePartObject(string name, TypeID type, Transform parent)
		{
			var part = new GameObject(name);
			part.transform.SetParent(parent, false);
			GameObject model = System.IO.Path.IsPathRooted(name) ? CarPartExternalLoader.LoadFromFile(name) : null;
			if (model != null)
			{
				Instantiate(model, part.transform, false);
			}
			var renderer = part.AddComponent<MeshRenderer>();
			if (type == CarVisualManager.SuspensionId)
			{
				var materials = new Material[s_suspensionMaterials.Length];
				for (int i = 0; i < materials.Length; i++)
				{
					materials[i] = new Material(Shader.Find("CarPaint")) { name = type.name + s_suspensionMaterials[i] };
				}
				renderer.sharedMaterials = materials;
				return part;
			}
			renderer.sharedMaterials = new[]
			{
				new Material(Shader.Find("CarPaint")) { name = type.name + CarVisualManager.BodyColorMaterialNamePart },
				new Material(Shader.Find("CarGlass")) { name = type.name + CarVisualManager.GlassColorMaterialNamePart },
			};
			return part;
		}

		// sets the colour on the materials of the object whose names have the part
		internal static void PaintObject(GameObject part, string materialNamePart, Color color)
		{
			if (part == null)
			{
				return;
			}
			foreach (Renderer renderer in part.GetComponentsInChildren<Renderer>(true))
			{
				foreach (Material material in renderer.sharedMaterials)
				{
					if (material != null && material.name != null && material.name.Contains(materialNamePart))
					{
						material.color = color;
					}
				}
			}
		}

		private void SetOnMaterials(string materialNamePart, Action<Material> set)
		{
			foreach (Renderer renderer in skeleton.GetComponentsInChildren<Renderer>(true))
			{
				foreach (Material material in renderer.sharedMaterials)
				{
					if (material != null && material.name != null && material.name.Contains(materialNamePart))
					{
						set(material);
					}
				}
			}
		}
	}
}
