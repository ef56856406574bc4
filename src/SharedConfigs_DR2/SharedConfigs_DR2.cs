/*
 * Holds shared configuration for cars and their customization: body kits, body and wheel parts,
 * paints with cost multipliers, vinyls, rims and category lists, plus small extension helpers for
 * cost and blocker checks. CarSharedMeta keeps the flat lists as loaded and, once PostDeserialize
 * runs, a set of private lookup dictionaries keyed by part id and by body kit id. The part getters
 * read only those dictionaries, so PostDeserialize must run after the lists are filled and before
 * any part lookup. The paint and body kit getters instead scan their lists on each call.
 */
namespace SharedConfigs_DR2
{
	using System;
	using System.Collections.Generic;

	using UnityEngine;

	public class CarSharedMeta : BaseBlockableItemSharedMeta
	{
		public bool enabled;

		public bool defaultLocked;

		public string name;

		public string icon;

		public string prefab;

		public string identifier;

		public int tier;

		public int sort;

		public int emptyBonnetId;

		public List<BodyKitItem> bodyKits;

		public List<BodyPartItem> bodyParts;

		public List<WheelPartItem> wheelParts;

		public Dictionary<CarModelSystem.TypeID, float> paintCategoryCostCoefficients;

		public Dictionary<CarModelSystem.CarPaintType, float> paintMaterialCostCoefficients;

		public CustomPaintItem customPaint;

		public List<PaintItem> bodyPaints;

		public List<PaintItem> wheelPaints;

		public List<PaintItem> glassPaints;

		public List<PaintItem> smokePaints;

		public List<PaintItem> suspensionPaints;

		/// <summary>
		/// Maps part id to body part, built from bodyParts; a repeated id keeps the last entry.
		/// </summary>
		private Dictionary<int, BodyPartItem> m_bodyPartsByIds;

		/// <summary>
		/// Maps body kit id, then part type, to every body part of that type listed in the kit, in
		/// kit order.
		/// </summary>
		private Dictionary<int, Dictionary<CarModelSystem.TypeID, List<BodyPartItem>>> m_bodyPartsForBodyKits;

		/// <summary>
		/// Maps body kit id, then part type, to the kit's default part for that type.
		/// </summary>
		private Dictionary<int, Dictionary<CarModelSystem.TypeID, BodyPartItem>> m_defaultBodyPartsForBodyKits;

		private Dictionary<int, WheelPartItem> m_wheelPartsByIds;

		/// <summary>
		/// Maps body kit id, then wheel category, to the wheel parts listed under that category.
		/// </summary>
		private Dictionary<int, Dictionary<BodyKitWheelCategory, List<WheelPartItem>>> m_wheelPartsForBodyKits;

		/// <summary>
		/// Maps body kit id to a single default wheel part.
		/// </summary>
		private Dictionary<int, WheelPartItem> m_defaultWheelPartsForBodyKits;

		/// <summary>
		/// Starts every list and dictionary empty, so lookups on a meta with missing sections find
		/// nothing instead of hitting null. Currency defaults to Coins.
		/// </summary>
		public CarSharedMeta()
		{
			paintCategoryCostCoefficients = new Dictionary<CarModelSystem.TypeID, float>();
			paintMaterialCostCoefficients = new Dictionary<CarModelSystem.CarPaintType, float>();
			bodyKits = new List<BodyKitItem>();
			bodyParts = new List<BodyPartItem>();
			wheelParts = new List<WheelPartItem>();
			bodyPaints = new List<PaintItem>();
			glassPaints = new List<PaintItem>();
			smokePaints = new List<PaintItem>();
			wheelPaints = new List<PaintItem>();
			customPaint = new CustomPaintItem();
			suspensionPaints = new List<PaintItem>();
			currencyType = CurrencyType.Coins;
		}

		/// <summary>
		/// discount is a fraction of cost: cost 1000 with discount 0.25 gives 1000 - round(250) =
		/// 750, and a discount of 0 keeps the full cost.
		/// </summary>
		public int CalculateCost(float discount)
		{
			return cost - Mathf.RoundToInt(cost * discount);
		}

		/// <summary>
		/// Linear search on each call; returns null when no kit has the id.
		/// </summary>
		public BodyKitItem GetBodyKit(int id)
		{
			return bodyKits.Find((BodyKitItem meta) => meta.id == id);
		}

		/// <summary>
		/// Same linear search and null result as GetBodyKit, here over bodyPaints; the other paint
		/// getters repeat it over their own lists.
		/// </summary>
		public PaintItem GetBodyPaint(int id)
		{
			return bodyPaints.Find((PaintItem meta) => meta.id == id);
		}

		public PaintItem GetWheelPaint(int id)
		{
			return wheelPaints.Find((PaintItem meta) => meta.id == id);
		}

		public PaintItem GetGlassPaint(int id)
		{
			return glassPaints.Find((PaintItem meta) => meta.id == id);
		}

		public PaintItem GetSmokePaint(int id)
		{
			return smokePaints.Find((PaintItem meta) => meta.id == id);
		}

		public PaintItem GetSuspensionPaint(int id)
		{
			return suspensionPaints.Find((PaintItem meta) => meta.id == id);
		}

		/// <summary>
		/// A type that has no entry returns 1 rather than 0; the material coefficient below follows
		/// the same rule.
		/// </summary>
		public float GetPaintCategoryCostCoefficient(CarModelSystem.TypeID partType)
		{
			float result = 0f;
			if (paintCategoryCostCoefficients.TryGetValue(partType, out result))
			{
				return result;
			}
			return 1f;
		}

		public float GetPaintMaterialCostCoefficient(CarModelSystem.CarPaintType paintType)
		{
			float result = 0f;
			if (paintMaterialCostCoefficients.TryGetValue(paintType, out result))
			{
				return result;
			}
			return 1f;
		}

		/// <summary>
		/// Reads m_bodyPartsByIds, which is null until PostDeserialize has run; an unknown id
		/// returns null.
		/// </summary>
		public BodyPartItem GetBodyPart(int id)
		{
			BodyPartItem result;
			m_bodyPartsByIds.TryGetValue(id, out result);

			return result;
		}

		/// <summary>
		/// Null when the kit id or the part type is absent. Otherwise it returns the list held in
		/// the index itself, so changing that list changes later lookups.
		/// </summary>
		public List<BodyPartItem> GetBodyParts(int bodyKitId, CarModelSystem.TypeID partType)
		{
			var bodyPartsByCategories = GetBodyPartsByCategories(bodyKitId);
			if (bodyPartsByCategories != null && bodyPartsByCategories.TryGetValue(partType, out List<BodyPartItem> result))
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Null unless the kit exists and has a default part of that type.
		/// </summary>
		public BodyPartItem GetDefaultBodyPart(int bodyKitId, CarModelSystem.TypeID partType)
		{
			if (m_defaultBodyPartsForBodyKits.TryGetValue(bodyKitId, out Dictionary<CarModelSystem.TypeID, BodyPartItem> defaultParts) && defaultParts.TryGetValue(partType, out BodyPartItem result))
			{
				return result;
			}
			return null;
		}

		public Dictionary<CarModelSystem.TypeID, List<BodyPartItem>> GetBodyPartsByCategories(int bodyKitId)
		{
			m_bodyPartsForBodyKits.TryGetValue(bodyKitId, out Dictionary<CarModelSystem.TypeID, List<BodyPartItem>> result);

			return result;
		}

		public Dictionary<CarModelSystem.TypeID, BodyPartItem> GetDefaultBodyPartsByCategories(int bodyKitId)
		{
			m_defaultBodyPartsForBodyKits.TryGetValue(bodyKitId, out Dictionary<CarModelSystem.TypeID, BodyPartItem> result);

			return result;
		}

		public WheelPartItem GetWheelPart(int id)
		{
			WheelPartItem result;
			m_wheelPartsByIds.TryGetValue(id, out result);

			return result;
		}

		/// <summary>
		/// Null for kits that have no default wheel part.
		/// </summary>
		public WheelPartItem GetDefaultWheelPart(int bodyKitId)
		{
			m_defaultWheelPartsForBodyKits.TryGetValue(bodyKitId, out WheelPartItem result);

			return result;
		}

		public Dictionary<BodyKitWheelCategory, List<WheelPartItem>> GetWheelPartsByCategories(int bodyKitId)
		{
			m_wheelPartsForBodyKits.TryGetValue(bodyKitId, out Dictionary<BodyKitWheelCategory, List<WheelPartItem>> result);

			return result;
		}

		/// <summary>
		/// Rebuilds the body part indexes from scratch. m_bodyPartsByIds is filled first because
		/// the kit loop resolves each kit entry through GetBodyPart, and entries whose id is not in
		/// bodyParts are dropped. Example: a kit listing ids 5 and 7, both of type Hood, with 7 as
		/// default, maps Hood to [5, 7] and its Hood default to 7. If a kit marks several parts of
		/// one type as default, the last one listed wins.
		/// </summary>
		private void FillBodyPartsForBodyKits()
		{
			m_bodyPartsByIds = new Dictionary<int, BodyPartItem>(bodyParts.Count);
			m_bodyPartsForBodyKits = new Dictionary<int, Dictionary<CarModelSystem.TypeID, List<BodyPartItem>>>(bodyKits.Count);
			m_defaultBodyPartsForBodyKits = new Dictionary<int, Dictionary<CarModelSystem.TypeID, BodyPartItem>>(bodyKits.Count);
			bodyParts.ForEach((BodyPartItem meta) => m_bodyPartsByIds[meta.id] = meta);
			for (int i = 0; i < bodyKits.Count; i++)
			{
				BodyKitItem bodyKitItem = bodyKits[i];
				Dictionary<CarModelSystem.TypeID, List<BodyPartItem>> dictionary = new Dictionary<CarModelSystem.TypeID, List<BodyPartItem>>();
				Dictionary<CarModelSystem.TypeID, BodyPartItem> dictionary2 = new Dictionary<CarModelSystem.TypeID, BodyPartItem>();
				for (int j = 0; j < bodyKitItem.bodyParts.Count; j++)
				{
					BodyKitPartItem bodyKitPartItem = bodyKitItem.bodyParts[j];
					BodyPartItem bodyPart = GetBodyPart(bodyKitPartItem.id);
					if (bodyPart != null)
					{
						CarModelSystem.TypeID partType = bodyPart.partType;
						if (bodyKitItem.IsDefaultBodyPart(bodyKitPartItem.id))
						{
							dictionary2[partType] = bodyPart;
						}
						if (!dictionary.TryGetValue(partType, out List<BodyPartItem> value))
						{
							value = new List<BodyPartItem>();
							dictionary.Add(partType, value);
						}
						value.Add(bodyPart);
					}
				}
				m_bodyPartsForBodyKits[bodyKitItem.id] = dictionary;
				m_defaultBodyPartsForBodyKits[bodyKitItem.id] = dictionary2;
			}
		}

		/// <summary>
		/// Same scheme for wheels, grouped with the kit's own BodyKitWheelCategory objects as keys.
		/// Each kit keeps at most one default wheel part: each default found overwrites the
		/// previous one, so the last default listed across all categories is kept, and kits with
		/// none get no entry.
		/// </summary>
		private void FillWheelPartsForBodyKits()
		{
			m_wheelPartsByIds = new Dictionary<int, WheelPartItem>(wheelPaints.Count);
			m_wheelPartsForBodyKits = new Dictionary<int, Dictionary<BodyKitWheelCategory, List<WheelPartItem>>>(bodyKits.Count);
			m_defaultWheelPartsForBodyKits = new Dictionary<int, WheelPartItem>();
			wheelParts.ForEach((WheelPartItem meta) => m_wheelPartsByIds[meta.id] = meta);
			for (int i = 0; i < bodyKits.Count; i++)
			{
				BodyKitItem bodyKitItem = bodyKits[i];
				Dictionary<BodyKitWheelCategory, List<WheelPartItem>> dictionary = new Dictionary<BodyKitWheelCategory, List<WheelPartItem>>();
				for (int j = 0; j < bodyKitItem.wheelCategories.Count; j++)
				{
					BodyKitWheelCategory bodyKitWheelCategory = bodyKitItem.wheelCategories[j];
					for (int k = 0; k < bodyKitWheelCategory.wheelParts.Count; k++)
					{
						BodyKitPartItem bodyKitPartItem = bodyKitWheelCategory.wheelParts[k];
						WheelPartItem wheelPart = GetWheelPart(bodyKitPartItem.id);
						if (wheelPart != null)
						{
							if (bodyKitItem.IsDefaultWheelPart(bodyKitPartItem.id, out List<CustomizationDR2.Enums.CarWheelAxles> axles))
							{
								m_defaultWheelPartsForBodyKits[bodyKitItem.id] = wheelPart;
							}
							if (!dictionary.TryGetValue(bodyKitWheelCategory, out List<WheelPartItem> value))
							{
								value = new List<WheelPartItem>();
								dictionary.Add(bodyKitWheelCategory, value);
							}
							value.Add(wheelPart);
						}
					}
				}
				m_wheelPartsForBodyKits[bodyKitItem.id] = dictionary;
			}
		}

		/// <summary>
		/// Must be called once the lists are filled; calling it again rebuilds all indexes from the
		/// current lists.
		/// </summary>
		public void PostDeserialize()
		{
			FillBodyPartsForBodyKits();
			FillWheelPartsForBodyKits();
		}
	}

	/// <summary>
	/// Custom paint defaults to Premium currency, unlike the Coins default of cars and vinyls.
	/// </summary>
	public class CustomPaintItem : BasePaintItem
	{
		public CustomPaintItem()
		{
			currencyType = CurrencyType.Premium;
		}
	}

	public class CustomizationCategory
	{
		public string key;

		public string name;

		public string icon;

		public bool visible;

		public int sort;

		/// <summary>
		/// Numeric form of key, not serialized; a key that is null or not an integer gives 0.
		/// </summary>
		[SimpleJSON.JsonIgnore]
		public int id
		{
			get
			{
				int i = 0;
				int.TryParse(key, out i);
				return i;
			}
		}

		public CustomizationCategory()
		{

		}

		public CustomizationCategory(string key, string name, string icon, bool visible, int sort)
		{
			this.key = key;
			this.name = name;
			this.icon = icon;
			this.visible = visible;
			this.sort = sort;
		}
	}

	public class CustomizationCategoriesSharedMeta : BaseMeta
	{
		public List<CustomizationCategory> partCategories;

		public List<CustomizationCategory> paintCategories;

		public List<CustomizationCategory> vinylCategories;

		public CustomizationCategoriesSharedMeta()
		{
			partCategories = new List<CustomizationCategory>();
			paintCategories = new List<CustomizationCategory>();
			vinylCategories = new List<CustomizationCategory>();
		}

		/// <summary>
		/// Exact, case-sensitive key match; null when no category has the key.
		/// </summary>
		public CustomizationCategory GetPartCategory(string key)
		{
			return partCategories.Find((CustomizationCategory category) => category.key == key);
		}

		public CustomizationCategory GetPaintCategory(string key)
		{
			return paintCategories.Find((CustomizationCategory category) => category.key == key);
		}

		/// <summary>
		/// Matches on the parsed id, so all categories with non-numeric keys match id 0, and the
		/// first of them is returned.
		/// </summary>
		public CustomizationCategory GetVinylCategory(int id)
		{
			return vinylCategories.Find((CustomizationCategory category) => category.id == id);
		}
	}

	public class Blocker
	{
		public BlockType blockType;

		public string key;

		public string data;

		public Blocker()
		{

		}
	}

	public static class ICanCostExtensions
	{
		/// <summary>
		/// True only for a positive cost in a currency other than None; a cost of 0 or
		/// CurrencyType.None both count as free.
		/// </summary>
		public static bool HasCost(this ICanCost item)
		{
			return item.cost > 0 && item.currencyType != CurrencyType.None;
		}
	}

	public static class IBlockableExtensions
	{
		/// <summary>
		/// A blocker object whose type is None counts as no blocker.
		/// </summary>
		public static bool HasBlocker(this IBlockable item)
		{
			return item.blocker != null && item.blocker.blockType != BlockType.None;
		}

		/// <summary>
		/// A null blocker reads as BlockType.None, so callers need no null check.
		/// </summary>
		public static BlockType GetBlockType(this IBlockable item)
		{
			if (item.blocker == null)
			{
				return BlockType.None;
			}
			return item.blocker.blockType;
		}
	}

	public class PaintItem : BasePaintItem
	{
		public HSBColor hsb;

		public PaintItem()
		{

		}

		public PaintItem(int id, int cost, CurrencyType currencyType, int sort, HSBColor hsb)
		{
			this.id = id;
			this.cost = cost;
			this.currencyType = currencyType;
			this.sort = sort;
			this.hsb = hsb;
		}
	}

	public class RimSharedMeta : BaseMeta
	{
		public string name;

		public string icon;

		public string prefab;

		public RimSharedMeta()
		{

		}

		public RimSharedMeta(int id, string name, string icon, string prefab)
		{
			this.id = id;
			this.name = name;
			this.icon = icon;
			this.prefab = prefab;
		}
	}

	public class VinylSharedMeta : BaseBlockableItemSharedMeta
	{
		[SimpleJSON.JsonIgnore]
		public const int VinylPresetsCategoryId = -1;

		public string texturePath;

		public string flippedTexturePath;

		public float minSize;

		public float maxSize;

		public Color[] defaultColors;

		public int categoryId;

		public int initAngle;

		public int sort;

		public bool defaultLocked;

		public VinylSharedMeta()
		{
			currencyType = CurrencyType.Coins;
		}

		public VinylSharedMeta(int id, int cost, CurrencyType currencyType, bool defaultLocked, int sort, string texturePath, string flippedTexturePath, float minSize, float maxSize, Color[] defaultColors, int categoryId)
		{
			this.id = id;
			this.cost = cost;
			this.currencyType = currencyType;
			this.defaultLocked = defaultLocked;
			this.sort = sort;
			this.texturePath = texturePath;
			this.flippedTexturePath = flippedTexturePath;
			this.minSize = minSize;
			this.maxSize = maxSize;
			this.defaultColors = defaultColors;
			this.categoryId = categoryId;
		}
	}

	/// <summary>
	/// Wheel part whose name, icon and prefab are read through a RimSharedMeta held in m_rimMeta.
	/// </summary>
	public class WheelPartItem : BasePartItem
	{
		public int wheelRimId;

		private RimSharedMeta m_rimMeta;

		[SimpleJSON.JsonIgnore]
		public string name => meta.name;

		[SimpleJSON.JsonIgnore]
		public string icon => meta.icon;

		[SimpleJSON.JsonIgnore]
		public string prefab => meta.prefab;

		/// <summary>
		/// Creates and keeps an empty RimSharedMeta when m_rimMeta is null, so name, icon and
		/// prefab return that object's null defaults instead of throwing.
		/// </summary>
		private RimSharedMeta meta
		{
			get
			{
				if (m_rimMeta == null)
				{
					m_rimMeta = new RimSharedMeta();
				}
				return m_rimMeta;
			}
		}

		public WheelPartItem()
		{
		}

		public WheelPartItem(int id, int cost, int installationCost, CurrencyType currencyType, bool defaultLocked, int wheelRimId)
			: base(installationCost, defaultLocked)
		{
			this.id = id;
			this.cost = cost;
			this.currencyType = currencyType;
			this.wheelRimId = wheelRimId;
		}
	}
}
