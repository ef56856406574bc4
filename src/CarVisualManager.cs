/*
 * Turns a car's stored visual settings into what is loaded and painted on a RaceCar: body and
 * interior part prefabs, wheels and tires, vinyl layers and per-slot paint. Nested types carry the
 * data: VisualSettings holds equipped part ids, tire looks, vinyl layers and a list of
 * CarPaintHolder entries keyed by CustomizationFlags, while MaterialParameters and
 * TirePartMaterial push values into Unity materials. ApplyVisual is the entry point: it runs body
 * parts, then wheels, then vinyls, then walks the colour flags in enum order and sends each set
 * flag to a paint method that looks the colour up with GetPaint and falls back to defaults. The
 * database model and game prefs are injected in the constructor, and a table of jobs keyed by node
 * name sets up components on externally loaded models. Static helpers map flags to model slots and
 * paint ids to paint types, and build random vinyl layers.
 */
using Customization;
using CarModelSystem;
using CarProfile;
using DI;
using System;
using PrefsModels;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using SyncMultiplayer;
using System.Xml.Serialization;
using System.ComponentModel;
using UnityEngine;
using Utils.VinylLayerExtensions;

public class CarVisualManager {
	/// <summary>
	/// Slot keys for the car model. ApplyBodyParts loads the blob shadow and cameras slots itself
	/// with fixed asset names, and for non-external cars it moves a wing path into the chassis
	/// slot.
	/// </summary>
	public static readonly TypeID BlobShadowTypeId = new TypeID("blobshadow");
	public static readonly TypeID WingTypeId = new TypeID("wing");
	public static readonly TypeID CamerasTypeId = new TypeID("cameras");

	/// <summary>
	/// Body slots: FlagToMaterialType maps each body colour flag to one of these, and fenders share
	/// the chassis slot.
	/// </summary>
	public static readonly TypeID ChassisId = new TypeID("chassis");
	public static readonly TypeID CageId = new TypeID("cage");
	public static readonly TypeID BumperFrontId = new TypeID("bumperfront");
	public static readonly TypeID BumperRearId = new TypeID("bumperrear");
	public static readonly TypeID SkirtsId = new TypeID("skirts");
	public static readonly TypeID DoorsId = new TypeID("doors");
	public static readonly TypeID RoofId = new TypeID("roof");
	public static readonly TypeID MirrorsId = new TypeID("mirrors");
	public static readonly TypeID BonnetId = new TypeID("bonnet");
	public static readonly TypeID TrunkId = new TypeID("trunk");
	public static readonly TypeID SpoilerId = new TypeID("spoiler");
	public static readonly TypeID LightsFrontId = new TypeID("lightsfront");
	public static readonly TypeID LightsRearId = new TypeID("lightsrear");

	/// <summary>
	/// Wheel slots used with LoadWheel and SetWheelPaint. ApplyBodyParts strips SuspensionId from
	/// its part map and loads it separately, and ApplySuspensionPaint paints BrakeCaliperId and
	/// SuspensionId.
	/// </summary>
	public static readonly TypeID TireId = new TypeID("tire");
	public static readonly TypeID RimId = new TypeID("rim");
	public static readonly TypeID SpokeId = new TypeID("spoke");
	public static readonly TypeID BrakeRotorId = new TypeID("brakerotor");
	public static readonly TypeID BrakeCaliperId = new TypeID("brakecaliper");
	public static readonly TypeID SuspensionId = new TypeID("suspension");

	/// <summary>
	/// Interior slots that FlagToMaterialType returns for the steering wheel, shifter, handbrake
	/// and seat colour flags.
	/// </summary>
	public static readonly TypeID SeatLeftId = new TypeID("seatleft");
	public static readonly TypeID SeatRightId = new TypeID("seatright");
	public static readonly TypeID SteeringWheelId = new TypeID("steeringwheel");
	public static readonly TypeID HandbrakeId = new TypeID("handbrake");
	public static readonly TypeID ShifterId = new TypeID("shifter");
	public static readonly TypeID InteriorId = new TypeID("interior");

	/// <summary>
	/// GlassLightsId serves both light-glass flags; FlagToGlassType then tells front from rear, and
	/// GlassId serves windows.
	/// </summary>
	public static readonly TypeID GlassId = new TypeID("glass");
	public static readonly TypeID GlassLightsId = new TypeID("glass_lights");


	/// <summary>
	/// Material groups that ApplyInteriorPaint passes to SetInteriorPaint: Alcantar1 for the
	/// steering wheel cover and seat bases, Alcantar2 for seat cushions, and InterorParts for
	/// spokes, shifter and handbrake.
	/// </summary>
	public static readonly TypeID Alcantar1 = new TypeID("alcantar1");
	public static readonly TypeID Alcantar2 = new TypeID("alcantar2");

	public static readonly TypeID InterorParts = new TypeID("interior_parts");

	public const string BodyColorMaterialNamePart = " - Paint";
	public const string GlassColorMaterialNamePart = " - Glass ";

	/// <summary>
	/// None is -1 so that real logos start at 0. ApplyCustomize puts the integer value into texture
	/// paths, e.g. the member with value 2 loads CustomTires/Logo/2_baseColor and
	/// CustomTires/Logo/2_normal.
	/// </summary>
	public enum TireLogos{
		None = -1,
		DriftHunters,
		EasyMade,
		TireEnemy,
		Tomiris,
		YoloTires
	}
	
	/// <summary>
	/// Same scheme as the logos: value 0 loads CustomTires/Logo/Stripes/0_stripeBase and
	/// 0_stripeNormal, and None clears the stripe textures instead.
	/// </summary>
	public enum TireLogoStripes{
		None = -1,
		Line,
		ThinLine,
		DottedLine,
		DottedCircleLine,
		StarsLine
	}
	
	/// <summary>
	/// The integer values double as tire texture indexes. LowGrip (1) loads
	/// CustomTires/TiresTextures/1_tire_baseColor and Winter loads the -1 set. SetFrictionParams
	/// produces only Worn through HighestGrip (0..3); Winter is forced by LoadTires when
	/// winterTires is on.
	/// </summary>
	public enum TyreProtectorGripType {
		Winter = -1,
		Worn,
		LowGrip,
		NormalGrip,
		HighestGrip,
	}

	/// <summary>
	/// Look of one axle's tires. Every field is a value type, so Copy's memberwise clone gives a
	/// copy whose edits do not reach the source.
	/// </summary>
	public class TireVisualSettings {
		public TyreProtectorGripType ProtectorGrip = TyreProtectorGripType.LowGrip;
		public TireLogos logo = TireLogos.None;
		public TireLogoStripes stripes = TireLogoStripes.None;
		public float visibleLogo;
		public float visibleStripes;

		public TireVisualSettings()
		{
		}

		public TireVisualSettings Copy()
		{
			return MemberwiseClone() as TireVisualSettings;
		}

		/// <summary>
		/// True when both arguments are the same reference (including both null) or every field
		/// matches; the float visibility values are compared exactly, so 0.5 and 0.5000001 differ.
		/// </summary>
		public static bool Same(TireVisualSettings a, TireVisualSettings b)
		{
			return a == b || (a != null && b != null && a.ProtectorGrip == b.ProtectorGrip && a.logo == b.logo &&
				a.stripes == b.stripes && a.visibleLogo == b.visibleLogo && a.visibleStripes == b.visibleStripes);
		}
	}
	
	/// <summary>
	/// Tire part material that rewrites the tire renderers' materials in ApplyCustomize and
	/// ApplyColor. It keeps the settings object it was given by reference, so later edits to that
	/// object show on the next ApplyCustomize.
	/// </summary>
	public class TirePartMaterial : ICarPartMaterial {
		private TireVisualSettings m_settings;

		public TirePartMaterial(TireVisualSettings visualSettings) {
			m_settings = visualSettings;
		}
		
		public void Dispose() {}
		
		/// <summary>
		/// Despite the name, a cache miss loads the texture synchronously. The cache is static,
		/// keyed by full resource path and shared by every tire, and a load that returns null is
		/// stored as well, so that path is not tried again.
		/// </summary>
		private void SetTextureAsync(string path, string name, Material material) {
			if (!m_customizationTexCache.TryGetValue(path, out var texture))
			{
				texture = ResourcesWrapper.Load<Texture>(path);
				m_customizationTexCache[path] = texture;
			}
			material.SetTexture(name, texture);
		}
		
		/// <summary>
		/// Returns without work unless the part is a CarWheelTirePart whose own material is a
		/// TirePartMaterial. The settings used are that material's, which need not be this
		/// instance's.
		/// </summary>
		public void ApplyCustomize(ICarPart part) {
			CarWheelTirePart tire = part as CarWheelTirePart;
			if (tire == null)
			{
				return;
			}
			var tirepartMaterial = tire.material as TirePartMaterial;
			if (tirepartMaterial == null)
			{
				return;
			}

			foreach (var tr in tire.renderers)
			{
				// Switches the renderer to its own copy of the customization material on first
				// use, so the textures below never land on a shared source material.
				var mat = GetOrCreateCustomizableMaterial(tr);

				// Example: grip LowGrip gives CustomTires/TiresTextures/1_tire, which gets
				// _baseColor, _rmo and _normal appended for the three tire maps.
				string path = $"{TiresPath}{(int)tirepartMaterial.m_settings.ProtectorGrip}_tire";
				SetTextureAsync(path + "_baseColor", "_TireBaseMap", mat);
				SetTextureAsync(path + "_rmo", "_TirePackMap", mat);
				SetTextureAsync(path + "_normal", "_TireNormalMap", mat);

				if (tirepartMaterial.m_settings.logo != TireLogos.None )
				{
					path = $"{TireLogoPath}{(int)tirepartMaterial.m_settings.logo}";
					SetTextureAsync(path + "_baseColor", "_LogoBasemap", mat);
					SetTextureAsync(path + "_normal", "_LogoNormal", mat);
				}
				else
				{
					// The logo colour mask is cleared here, but no branch of this method ever
					// assigns it.
					mat.SetTexture("_LogoColormaskMap", null);
					mat.SetTexture("_LogoBasemap", null);
					mat.SetTexture("_LogoNormal", null);
				}
				
				if (tirepartMaterial.m_settings.stripes != TireLogoStripes.None)
				{
					path = $"{TireLogoStripePath}{(int)tirepartMaterial.m_settings.stripes}";
					SetTextureAsync(path + "_stripeBase", "_StripeBasemap", mat);
					SetTextureAsync(path + "_stripeNormal", "_StripeNormal", mat);
				}
				else
				{
					mat.SetTexture("_StripeBasemap", null);
					mat.SetTexture("_StripeNormal", null);
				}
			}
		}

		private const string CustomizationShaderName = "CarTireCustomization";
		private const string CustomizationMaterialPath = "CustomTires/CarTireCustomization";
		private const string TiresPath = "CustomTires/TiresTextures/";
		private const string TireLogoPath = "CustomTires/Logo/";
		private const string TireLogoStripePath = "CustomTires/Logo/Stripes/";
		
		/// <summary>
		/// Template loaded lazily on the first tire that needs conversion; each renderer gets its
		/// own instantiated copy of it.
		/// </summary>
		private static Material m_customizationMatSource;
		private static Dictionary<string, Texture> m_customizationTexCache = new Dictionary<string, Texture>();

		/// <summary>
		/// Strips the part of the shader name up to the first slash, e.g.
		/// "Custom/CarTireCustomization" becomes "CarTireCustomization". A renderer already on that
		/// shader is left alone, so repeated calls reuse the instance made the first time.
		/// </summary>
		static Material GetOrCreateCustomizableMaterial(Renderer renderer)
		{
			string shaderName = renderer.sharedMaterial.shader.name;
			int iOfSlash = shaderName.IndexOf('/');
			if (iOfSlash != -1)
				shaderName = shaderName.Substring(iOfSlash + 1);
					
			if (shaderName != CustomizationShaderName)
			{
				if (m_customizationMatSource == null)
					m_customizationMatSource = ResourcesWrapper.Load<Material>(CustomizationMaterialPath);
				// The copy is assigned through sharedMaterial, so each renderer owns a separate
				// instance and tires can carry different settings.
				Material customizableMaterial = UnityEngine.Object.Instantiate(m_customizationMatSource);
				customizableMaterial.name += "(Instance)";
				renderer.sharedMaterial = customizableMaterial;
			}
			return renderer.sharedMaterial;
		}

		

		/// <summary>
		/// Writes one sticker colour into every tire renderer's material. Sticker1 sets _BaseColor,
		/// Sticker2 _SecondaryColor and Sticker3 _ThirdColor; any other index changes nothing,
		/// although the material is still converted.
		/// </summary>
		public void ApplyColor(ICarPart part, CarPaintColor color, TireStickerIndex index) {
			CarWheelTirePart tire = part as CarWheelTirePart;
			if (tire == null)
			{
				return;
			}

			foreach (var tr in tire.renderers)
			{
				var mat = GetOrCreateCustomizableMaterial(tr);

				if (index == TireStickerIndex.Sticker1)
				{
					mat.SetColor("_BaseColor", color.ToColor());
					continue;
				}
				if (index == TireStickerIndex.Sticker2)
				{
					mat.SetColor("_SecondaryColor", color.ToColor());
					continue;
				}
				if (index == TireStickerIndex.Sticker3)
				{
					mat.SetColor("_ThirdColor", color.ToColor());
					continue;
				}
			}
		}
	}

	/// <summary>
	/// One paint slot: the flag it belongs to, a paint material id and optional main, specular and
	/// duo colours. A null field means no stored value, and the paint methods then use car or
	/// global defaults.
	/// </summary>
	[Serializable]
	public class CarPaintHolder : IEquatable<CarPaintHolder> {
		public CustomizationFlags type;
		public int? id;
		public Color? color;
		public Color? specColor;
		public Color? duoColor;

		public CarPaintHolder() {}

		/// <summary>
		/// Copy constructor used by VisualSettings.Copy so that copies do not share holders; all
		/// fields are value types or nullables.
		/// </summary>
		public CarPaintHolder(CarPaintHolder other) {
			type = other.type;
			id = other.id;
			color = other.color;
			specColor = other.specColor;
			duoColor = other.duoColor;
		}

		public CarPaintHolder(CustomizationFlags type, int? id, Color? color, Color? specColor = null, Color? duoColor = null) {
			this.type = type;
			this.id = id;
			this.color = color;
			this.specColor = specColor;
			this.duoColor = duoColor;
		}

		/// <summary>
		/// Builds a holder from a database default-colours record, used for the wheel rim and spoke
		/// slots.
		/// </summary>
		public CarPaintHolder(CustomizationFlags type, DB.Meta.DefaultColorsMeta meta) {
			this.type = type;
			id = meta.defaultMaterial;
			color = meta.defaultColor;
			specColor = meta.defaultSpecularColor;
			duoColor = meta.defaultDuoColor;
		}

		/// <summary>
		/// List.Contains relies on this through the default equality comparer, which is how
		/// VisualSettings.Equals compares colour lists. The nullable fields are equal when both are
		/// null or both hold equal values.
		/// </summary>
		public bool Equals(CarPaintHolder other) {
			if (other == null) {
				return false;
			}
			return id == other.id && type == other.type && color == other.color
			       && specColor == other.specColor && duoColor == other.duoColor;
		}
	}

	/// <summary>
	/// Per-car visual configuration stored in prefs and applied by ApplyVisual. The new format
	/// keeps paint in colors; the JsonIgnore fields are the older flat colour layout, read by
	/// Equals and TransformToNewFormat.
	/// </summary>
	public class VisualSettings {
		public int rearWheels = 0;
		public int frontWheels = 0;
		public int vinylPresetId = -1;
		public bool lockChangeWheels = false;

		/// <summary>
		/// Wheel ids from a body kit. They are not serialized; ApplyBodyParts resets them to 0
		/// before part commands run, and ApplyWheelParts prefers a non-zero value when useKitWheels
		/// is set.
		/// </summary>
		[SimpleJSON.JsonIgnore]
		public int kitRearWheels = 0;
		[SimpleJSON.JsonIgnore]
		public int kitFrontWheels = 0;

		public bool winterTires = false;

		/// <summary>
		/// Marks settings loaded in the older flat layout; TransformToNewFormat does nothing unless
		/// it is set.
		/// </summary>
		[SimpleJSON.JsonIgnore]
		public bool oldColorsFormat = false;

		/// <summary>
		/// Older flat colour fields. In this file they are read by the Equals fallback and copied
		/// into colors by TransformToNewFormat.
		/// </summary>
		[SimpleJSON.JsonIgnore]
		public Color? bodyColor = null;
		[SimpleJSON.JsonIgnore]
		public Color? bodySpecularColor = null;
		[SimpleJSON.JsonIgnore]
		public Color? bodyDuoColor = null;
		[SimpleJSON.JsonIgnore]
		public int? wheelRimColorFrontId = null;
		[SimpleJSON.JsonIgnore]
		public Color? wheelRimFrontColor = null;
		[SimpleJSON.JsonIgnore]
		public Color? wheelRimFrontSpecColor = null;
		[SimpleJSON.JsonIgnore]
		public Color? wheelRimFrontDuoColor = null;
		[SimpleJSON.JsonIgnore]
		public int? wheelRimColorRearId = null;
		[SimpleJSON.JsonIgnore]
		public Color? wheelRimRearColor = null;
		[SimpleJSON.JsonIgnore]
		public Color? wheelRimRearSpecColor = null;
		[SimpleJSON.JsonIgnore]
		public Color? wheelRimRearDuoColor = null;
		[SimpleJSON.JsonIgnore]
		public int? wheelSpokeColorFrontId = null;
		[SimpleJSON.JsonIgnore]
		public Color? wheelSpokeFrontColor = null;
		[SimpleJSON.JsonIgnore]
		public Color? wheelSpokeFrontSpecColor = null;
		[SimpleJSON.JsonIgnore]
		public Color? wheelSpokeFrontDuoColor = null;
		[SimpleJSON.JsonIgnore]
		public int? wheelSpokeColorRearId = null;
		[SimpleJSON.JsonIgnore]
		public Color? wheelSpokeRearColor = null;
		[SimpleJSON.JsonIgnore]
		public Color? wheelSpokeRearSpecColor = null;
		[SimpleJSON.JsonIgnore]
		public Color? wheelSpokeRearDuoColor = null;
		[SimpleJSON.JsonIgnore]
		public Color? smokeColor = null;
		[SimpleJSON.JsonIgnore]
		public Color? glassColor = null;
		[SimpleJSON.JsonIgnore]
		public int? colorId = null;
		[SimpleJSON.JsonIgnore]
		public int? smokeColorId = null;
		[SimpleJSON.JsonIgnore]
		public int? glassColorId = null;

		/// <summary>
		/// Applied in list order by ApplyVinyls, and compared in order by Equals.
		/// </summary>
		public List<VinylSystem.VinylLayer> vinylLayers = new List<VinylSystem.VinylLayer>();

		/// <summary>
		/// parts holds local part ids. networkparts maps an external package id to native part ids
		/// inside that package, the form sent over the network; the Mutate methods move entries
		/// between the two.
		/// </summary>
		public HashSet<int> parts = new HashSet<int>();
		public Dictionary<ulong, HashSet<int>> networkparts = new Dictionary<ulong, HashSet<int>>();

		public bool useKitWheels = true;

		public TireVisualSettings frontTire = new TireVisualSettings
		{
			logo = TireLogos.None,
			ProtectorGrip = TyreProtectorGripType.LowGrip,
			visibleLogo = 0,
			visibleStripes = 0
		};
		public TireVisualSettings rearTire = new TireVisualSettings
		{
			logo = TireLogos.None,
			ProtectorGrip = TyreProtectorGripType.LowGrip,
			visibleLogo = 0,
			visibleStripes = 0
		};

		/// <summary>
		/// Paint entries, one per flag after ResetColors or TransformToNewFormat. GetPaint returns
		/// the first entry whose type matches.
		/// </summary>
		public List<CarPaintHolder> colors = new List<CarPaintHolder>();

		public VisualSettings() {}

		/// <summary>
		/// Clears vinyls and network parts and rebuilds the colours. With a null car, ResetColors
		/// also empties colors and parts; with a car, parts are kept.
		/// </summary>
		public void Reset(DB.Meta.PlayerCar car = null) {
			vinylLayers.Clear();
			networkparts.Clear();
			ResetColors(car);
			vinylPresetId = -1;
		}

		/// <summary>
		/// Compares paint, vinyl layers, part sets and wheel and tire settings. Paint is compared
		/// through the flat legacy fields when both colour lists are empty, and through the colour
		/// lists otherwise.
		/// </summary>
		public override bool Equals(object obj) {
			VisualSettings otherSetting = obj as VisualSettings;
			if (otherSetting == null) return false;

			bool equalPaint;
			// Example: two settings freshly loaded in the old layout both have empty colour lists,
			// so their legacy fields decide paint equality.
			if (otherSetting.colors.Count <= 0 && colors.Count <= 0)
			{
				equalPaint = bodyColor == otherSetting.bodyColor && 
				             bodyDuoColor == otherSetting.bodyDuoColor && 
				             bodySpecularColor == otherSetting.bodySpecularColor &&
				             colorId == otherSetting.colorId && 
				             glassColor == otherSetting.glassColor && 
				             wheelRimColorFrontId == otherSetting.wheelRimColorFrontId && 
				             wheelRimFrontColor == otherSetting.wheelRimFrontColor && 
				             wheelRimFrontSpecColor == otherSetting.wheelRimFrontSpecColor &&
				             wheelRimFrontDuoColor == otherSetting.wheelRimFrontDuoColor &&
				             wheelRimColorRearId == otherSetting.wheelRimColorRearId && 
				             wheelRimRearColor == otherSetting.wheelRimRearColor && 
				             wheelRimRearSpecColor == otherSetting.wheelRimRearSpecColor &&
				             wheelRimRearDuoColor == otherSetting.wheelRimRearDuoColor &&
				             wheelSpokeColorFrontId == otherSetting.wheelSpokeColorFrontId && 
				             wheelSpokeFrontColor == otherSetting.wheelSpokeFrontColor &&
				             wheelSpokeFrontSpecColor == otherSetting.wheelSpokeFrontSpecColor &&
				             wheelSpokeFrontDuoColor == otherSetting.wheelSpokeFrontDuoColor &&
				             wheelSpokeColorRearId == otherSetting.wheelSpokeColorRearId && 
				             wheelSpokeRearColor == otherSetting.wheelSpokeRearColor && 
				             wheelSpokeRearSpecColor == otherSetting.wheelSpokeRearSpecColor &&
				             wheelSpokeRearDuoColor == otherSetting.wheelSpokeRearDuoColor &&
				             smokeColor == otherSetting.smokeColor &&
				             vinylPresetId == otherSetting.vinylPresetId;
			} else {
				// Counts must match and each holder here must have an equal holder in the other
				// list, by CarPaintHolder.Equals.
				equalPaint = colors.Count == otherSetting.colors.Count;
				if (equalPaint) {
					foreach (CarPaintHolder current in colors) {
						if (!otherSetting.colors.Contains(current)) {	
							equalPaint = false;
							break;
						}
					}
				}
			}
			
			// Cheap size checks run first so that the element loops below can index the other list
			// safely.
			bool equalLayers = vinylLayers.Count == otherSetting.vinylLayers.Count;
			bool equalParts = parts.Count == otherSetting.parts.Count;
			bool equalNetworkParts = networkparts.Count == otherSetting.networkparts.Count;
			
			if (!equalLayers || !equalParts || !equalNetworkParts || !equalPaint) {
				return false;
			}
			// Layer order matters: the same layers in a different order compare unequal.
			for (int i = 0; i < vinylLayers.Count; i++) {
				if(!vinylLayers[i].LayerEquals(otherSetting.vinylLayers[i])) {
					return false;
				}
			}
			foreach (int current2 in parts) {
				if (!otherSetting.parts.Contains(current2)) {
					return false;
				}
			}
			foreach (KeyValuePair<ulong, HashSet<int>> current3 in networkparts) {
				if (!otherSetting.networkparts.ContainsKey(current3.Key)) {
					return false;
				}
				// ContainsValue compares HashSet references, so this passes when the very same set
				// object is stored under any key, as happens between a settings object and its
				// Copy, which share the inner sets.
				if (!otherSetting.networkparts.ContainsValue(current3.Value)) {
					return false;
				}
			}
			return (rearWheels == otherSetting.rearWheels && 
			    frontWheels == otherSetting.frontWheels && 
			    vinylPresetId == otherSetting.vinylPresetId &&
			    lockChangeWheels  == otherSetting.lockChangeWheels &&
			    useKitWheels == otherSetting.useKitWheels && 
			    winterTires == otherSetting.winterTires &&
			    TireVisualSettings.Same(frontTire, otherSetting.frontTire) && TireVisualSettings.Same(rearTire, otherSetting.rearTire));
		}

		/// <summary>
		/// Rebuilds colors from the car's database defaults. With oldFormat the body, wheel, window
		/// and smoke entries are skipped because TransformToNewFormat adds them from the legacy
		/// fields; without it, 21 such entries come first, then 16 interior, sticker, suspension
		/// and light-glass entries, 37 in all.
		/// </summary>
		public void ResetColors(DB.Meta.PlayerCar car = null, bool oldFormat = false) {
			if (car != null) {
				colors.Clear();
				if (!oldFormat)
				{
					colors.Add(new CarPaintHolder(CustomizationFlags.ChassisColor, car.defaultColorId, car.defaultColor, car.defaultSpecularColor, car.defaultDuoColor));
					colors.Add(new CarPaintHolder(CustomizationFlags.RampColor, car.defaultColorId, car.defaultColor, car.defaultSpecularColor, car.defaultDuoColor));
					colors.Add(new CarPaintHolder(CustomizationFlags.RollCageColor, car.defaultColorId, car.defaultColor, car.defaultSpecularColor, car.defaultDuoColor));
					colors.Add(new CarPaintHolder(CustomizationFlags.FrontBumperColor, car.defaultColorId, car.defaultColor, car.defaultSpecularColor, car.defaultDuoColor));
					colors.Add(new CarPaintHolder(CustomizationFlags.RearBumperColor, car.defaultColorId, car.defaultColor, car.defaultSpecularColor, car.defaultDuoColor));
					colors.Add(new CarPaintHolder(CustomizationFlags.SkirtsColor, car.defaultColorId, car.defaultColor, car.defaultSpecularColor, car.defaultDuoColor));
					colors.Add(new CarPaintHolder(CustomizationFlags.DoorsColor, car.defaultColorId, car.defaultColor, car.defaultSpecularColor, car.defaultDuoColor));
					colors.Add(new CarPaintHolder(CustomizationFlags.RoofColor, car.defaultColorId, car.defaultColor, car.defaultSpecularColor, car.defaultDuoColor));
					colors.Add(new CarPaintHolder(CustomizationFlags.SideMirrorsColor, car.defaultColorId, car.defaultColor, car.defaultSpecularColor, car.defaultDuoColor));
					colors.Add(new CarPaintHolder(CustomizationFlags.HoodColor, car.defaultColorId, car.defaultColor, car.defaultSpecularColor, car.defaultDuoColor));
					colors.Add(new CarPaintHolder(CustomizationFlags.TrunkColor, car.defaultColorId, car.defaultColor, car.defaultSpecularColor, car.defaultDuoColor));
					colors.Add(new CarPaintHolder(CustomizationFlags.SpoilerColor, car.defaultColorId, car.defaultColor, car.defaultSpecularColor, car.defaultDuoColor));
					colors.Add(new CarPaintHolder(CustomizationFlags.FendersColor, car.defaultColorId, car.defaultColor, car.defaultSpecularColor, car.defaultDuoColor));
					colors.Add(new CarPaintHolder(CustomizationFlags.FrontLightsColor, car.defaultColorId, car.defaultColor, car.defaultSpecularColor, car.defaultDuoColor));
					colors.Add(new CarPaintHolder(CustomizationFlags.RearLightsColor, car.defaultColorId, car.defaultColor, car.defaultSpecularColor, car.defaultDuoColor));
					colors.Add(new CarPaintHolder(CustomizationFlags.FrontWheelRimsColor, car.defaultWheelsColors.defaultFrontRimColors));
					colors.Add(new CarPaintHolder(CustomizationFlags.FrontWheelSpokesColor, car.defaultWheelsColors.defaultFrontSpokeColors));
					colors.Add(new CarPaintHolder(CustomizationFlags.RearWheelRimsColor, car.defaultWheelsColors.defaultRearRimColors));
					colors.Add(new CarPaintHolder(CustomizationFlags.RearWheelSpokesColor, car.defaultWheelsColors.defaultRearSpokeColors));
					colors.Add(new CarPaintHolder(CustomizationFlags.WindowsColor, car.defaultGlassColorId, DEFAULT_GLASS_COLOR));
					colors.Add(new CarPaintHolder(CustomizationFlags.SmokeColor, car.defaultSmokeColorId, DEFAULT_SMOKE_COLOR));
				}
				colors.Add(new CarPaintHolder(CustomizationFlags.SteeringWheelSpokesColor, 6, DEFAULT_GENERIC_COLOR)); // 6 means metal in the db
				colors.Add(new CarPaintHolder(CustomizationFlags.SteeringWheelCoverColor, 6, DEFAULT_INTERIOR_ALCANTAR_COLOR)); // 6 means metal in the db
				colors.Add(new CarPaintHolder(CustomizationFlags.ShifterColor, 6, DEFAULT_GENERIC_COLOR)); // 6 means metal in the db
				colors.Add(new CarPaintHolder(CustomizationFlags.HandbrakeColor, 6, DEFAULT_GENERIC_COLOR)); // 6 means metal in the db
				colors.Add(new CarPaintHolder(CustomizationFlags.RightSeatBaseColor, 6, DEFAULT_INTERIOR_ALCANTAR_COLOR)); // 6 means metal in the db
				colors.Add(new CarPaintHolder(CustomizationFlags.RightSeatCushionColor, 6, DEFAULT_INTERIOR_ALCANTAR_COLOR)); // 6 means metal in the db
				colors.Add(new CarPaintHolder(CustomizationFlags.LeftSeatBaseColor, 6, DEFAULT_INTERIOR_ALCANTAR_COLOR)); // 6 means metal in the db
				colors.Add(new CarPaintHolder(CustomizationFlags.LeftSeatCushionColor, 6, DEFAULT_INTERIOR_ALCANTAR_COLOR)); // 6 means metal in the db
				colors.Add(new CarPaintHolder(CustomizationFlags.TireSticker1, 1, DEFAULT_TIRE_STICKER_COLOR)); // 1 means metallic in thw db
				colors.Add(new CarPaintHolder(CustomizationFlags.TireSticker2, 1, DEFAULT_TIRE_STICKER_COLOR)); // 1 means metallic in thw db
				colors.Add(new CarPaintHolder(CustomizationFlags.ArmColor, 1, DEFAULT_GENERIC_COLOR)); // 1 means metallic in thw db
				colors.Add(new CarPaintHolder(CustomizationFlags.SpringColor, 1, DEFAULT_GENERIC_COLOR)); // 1 means metallic in thw db
				colors.Add(new CarPaintHolder(CustomizationFlags.StrutColor, 1, DEFAULT_GENERIC_COLOR)); // 1 means metallic in thw db
				colors.Add(new CarPaintHolder(CustomizationFlags.CalliperColor, 1, DEFAULT_GENERIC_COLOR)); // 1 means metallic in thw db
				// Both light-glass slots start from the car's default glass id and the global
				// glass colour, the same as windows.
				colors.Add(new CarPaintHolder(CustomizationFlags.FrontLightsGlassColor, car.defaultGlassColorId, DEFAULT_GLASS_COLOR));
				colors.Add(new CarPaintHolder(CustomizationFlags.RearLightsGlassColor, car.defaultGlassColorId, DEFAULT_GLASS_COLOR));
			} else {
				// Without a car the colours and the equipped parts are both dropped.
				colors.Clear();
				parts.Clear();
			}
		}

		/// <summary>
		/// Converts the flat legacy colour fields into colors. ResetColors with oldFormat first
		/// adds the 16 entries with no legacy field, then the 21 entries below copy each legacy
		/// value, so the result has the same slots as the new format.
		/// </summary>
		public void TransformToNewFormat(DB.Meta.PlayerCar car)
		{
			if (!oldColorsFormat)
			{
				return;
			}

			// ResetColors clears colors when a car is given, so repeated calls rebuild the list
			// rather than append. With a null car it also clears parts and adds none of the 16
			// default entries.
			ResetColors(car, true);

			colors.Add(new CarPaintHolder(CustomizationFlags.ChassisColor, colorId, bodyColor, bodySpecularColor, bodyDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.RampColor, colorId, bodyColor, bodySpecularColor, bodyDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.RollCageColor, colorId, bodyColor, bodySpecularColor, bodyDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.FrontBumperColor, colorId, bodyColor, bodySpecularColor, bodyDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.RearBumperColor, colorId, bodyColor, bodySpecularColor, bodyDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.SkirtsColor, colorId, bodyColor, bodySpecularColor, bodyDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.DoorsColor, colorId, bodyColor, bodySpecularColor, bodyDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.RoofColor, colorId, bodyColor, bodySpecularColor, bodyDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.SideMirrorsColor, colorId, bodyColor, bodySpecularColor, bodyDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.HoodColor, colorId, bodyColor, bodySpecularColor, bodyDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.TrunkColor, colorId, bodyColor, bodySpecularColor, bodyDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.SpoilerColor, colorId, bodyColor, bodySpecularColor, bodyDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.FendersColor, colorId, bodyColor, bodySpecularColor, bodyDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.FrontLightsColor, colorId, bodyColor, bodySpecularColor, bodyDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.RearLightsColor, colorId, bodyColor, bodySpecularColor, bodyDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.FrontWheelRimsColor, wheelRimColorFrontId, wheelRimFrontColor, wheelRimFrontSpecColor, wheelRimFrontDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.FrontWheelSpokesColor, wheelSpokeColorFrontId, wheelSpokeFrontColor, wheelSpokeFrontSpecColor, wheelSpokeFrontDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.RearWheelRimsColor, wheelRimColorRearId, wheelRimRearColor, wheelRimRearSpecColor, wheelRimRearDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.RearWheelSpokesColor, wheelSpokeColorRearId, wheelSpokeRearColor, wheelSpokeRearSpecColor, wheelSpokeRearDuoColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.WindowsColor, glassColorId, glassColor));
			colors.Add(new CarPaintHolder(CustomizationFlags.SmokeColor, smokeColorId, smokeColor));
		}

		/// <summary>
		/// The part set, vinyl list, tire settings and colour holders get new containers, but the
		/// HashSets inside networkparts and the VinylLayer objects are shared with the source, so
		/// changing one of them changes both.
		/// </summary>
		public VisualSettings Copy() {
			VisualSettings visualSettings = MemberwiseClone() as VisualSettings;
			visualSettings.parts = new HashSet<int>(parts);
			visualSettings.networkparts = new Dictionary<ulong, HashSet<int>>(networkparts);
			visualSettings.frontTire = frontTire?.Copy();
			visualSettings.rearTire = rearTire?.Copy();
			visualSettings.vinylLayers = new List<VinylSystem.VinylLayer>(vinylLayers);
			visualSettings.colors = new List<CarPaintHolder>(colors.Count);

			foreach (var current in colors)
			{
				visualSettings.colors.Add(new CarPaintHolder(current));
			}
			return visualSettings;
		}

		/// <summary>
		/// Moves every external part out of parts into networkparts, grouped by package id with
		/// native ids, e.g. two parts from package 42 with native ids 3 and 7 become {42: {3, 7}}.
		/// It mutates this object and returns it, so call it on a Copy to keep the local form.
		/// </summary>
		public VisualSettings MutateToNetworkParts() {
			networkparts.Clear();
			List<CarPart> list = CarPartDatabase.ConvertToPartList(parts);

			HashSet<int> hashSet = null;
			foreach (CarPart current in list) {
				if (current.external) {
					// Removing from parts while looping is allowed because the loop runs over the
					// separate list built from it above.
					parts.Remove(current.id);
					if (!networkparts.TryGetValue(current.packetid, out hashSet)) {
						hashSet = new HashSet<int>();
						networkparts.Add(current.packetid, hashSet);
					}
					hashSet.Add(current.nativeid);
				}
			}
			// Vinyls are dropped from the outgoing settings when the platform overlay restricts
			// user-generated or shared content.
			if (GameOverlay.Overlay.instance.IsUserGeneratedContentRestricted || GameOverlay.Overlay.instance.IsUserShareContentRestricted) {
				vinylLayers.Clear();
			}
			return this;
		}

		/// <summary>
		/// Reverses MutateToNetworkParts for packages whose external database is loaded, adding
		/// local ids to parts. Native ids missing from a loaded package are dropped, since the
		/// whole key is removed.
		/// </summary>
		public VisualSettings MutateToLocalParts() {
			List<ulong> list = new List<ulong>();
			foreach (KeyValuePair<ulong, HashSet<int>> current in networkparts) {
				CarPartExternalDatabase carPartExternalDatabase = null;
				if (CarPartDatabase.externalDatabases.TryGetValue(current.Key, out carPartExternalDatabase)) {
					list.Add(current.Key);
					foreach (int current2 in current.Value) {
						CarPart carPart = null;
						if (carPartExternalDatabase.nativeParts.TryGetValue(current2, out carPart)) {
							parts.Add(carPart.id);
						}
					}
				} else {
					// An unknown package stays in networkparts and a download is requested, so a
					// later call can convert it once the package is known.
					GameOverlay.Overlay.instance.UGC.RequestCarPackage(current.Key);
				}
			}
			// Keys are removed after the loop because a dictionary cannot be changed while it is
			// enumerated.
			foreach (ulong current3 in list) {
				networkparts.Remove(current3);
			}
			return this;
		}

	   
		/// <summary>
		/// Equipped parts' colour overrides take precedence: the first part in list order with a
		/// cached paint of this type wins, and colors is checked only when none does. Returns null
		/// when neither has the type. The returned holder is the stored one, not a copy.
		/// </summary>
		public CarPaintHolder GetPaint(CustomizationFlags type)
		{
			var cars = CarPartDatabase.ConvertToPartList(parts);
			foreach (var part in cars)
			{
				if (part is null || part.colorOverrides is null || part.colorOverrides.Count <= 0)
				{
					continue;
				}

				foreach (var @override in part.colorOverrides)
				{
					if (@override.cachedPaint != null && @override.cachedPaint.type == type)
					{
						return @override.cachedPaint;
					}
				}
			}

			foreach (var paint in colors)
			{
				if (paint.type == type)
				{
					return paint;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns a fresh holder whose type is None, not the requested flag, so callers set the
		/// type if they store it.
		/// </summary>
		public CarPaintHolder GetDefaultPaint(DB.Meta.PlayerCar car, CustomizationFlags type)
		{
			switch (type)
			{
				case CustomizationFlags.ChassisColor:
				case CustomizationFlags.RampColor:
				case CustomizationFlags.RollCageColor:
				case CustomizationFlags.FrontBumperColor:
				case CustomizationFlags.RearBumperColor:
				case CustomizationFlags.SkirtsColor:
				case CustomizationFlags.DoorsColor:
				case CustomizationFlags.RoofColor:
				case CustomizationFlags.SideMirrorsColor:
				case CustomizationFlags.HoodColor:
				case CustomizationFlags.TrunkColor:
				case CustomizationFlags.SpoilerColor:
				case CustomizationFlags.FendersColor:
				case CustomizationFlags.FrontLightsColor:
				case CustomizationFlags.RearLightsColor:
					return new CarPaintHolder(CustomizationFlags.None, car.defaultColorId, car.defaultColor, 
						car.defaultSpecularColor, car.defaultDuoColor);

				case CustomizationFlags.SteeringWheelCoverColor:
				case CustomizationFlags.RightSeatBaseColor:
				case CustomizationFlags.RightSeatCushionColor:
				case CustomizationFlags.LeftSeatBaseColor:
				case CustomizationFlags.LeftSeatCushionColor:
					return new CarPaintHolder(CustomizationFlags.None, 6, DEFAULT_INTERIOR_ALCANTAR_COLOR);
					// 6 means metal in the db

				case CustomizationFlags.FrontWheelRimsColor:
					return new CarPaintHolder(CustomizationFlags.None, car.defaultWheelsColors.defaultFrontRimColors);
				case CustomizationFlags.FrontWheelSpokesColor:
					return new CarPaintHolder(CustomizationFlags.None, car.defaultWheelsColors.defaultFrontSpokeColors);
				case CustomizationFlags.RearWheelRimsColor:
					return new CarPaintHolder(CustomizationFlags.None, car.defaultWheelsColors.defaultRearRimColors);
				case CustomizationFlags.RearWheelSpokesColor:
					return new CarPaintHolder(CustomizationFlags.None, car.defaultWheelsColors.defaultRearSpokeColors);

				case CustomizationFlags.TireSticker1:
				case CustomizationFlags.TireSticker2:
				case CustomizationFlags.TireSticker3:
					return new CarPaintHolder(CustomizationFlags.None, 1, DEFAULT_TIRE_STICKER_COLOR);
				// 1 means metallic in thw db

				case CustomizationFlags.FrontLightsGlassColor:
				case CustomizationFlags.RearLightsGlassColor:
				case CustomizationFlags.WindowsColor:
					return new CarPaintHolder(CustomizationFlags.None, car.defaultGlassColorId, DEFAULT_GLASS_COLOR);

				case CustomizationFlags.SmokeColor:
					return new CarPaintHolder(CustomizationFlags.None, car.defaultSmokeColorId, DEFAULT_SMOKE_COLOR);

				case CustomizationFlags.SteeringWheelSpokesColor:
				case CustomizationFlags.ShifterColor:
				case CustomizationFlags.HandbrakeColor:
				case CustomizationFlags.ArmColor:
				case CustomizationFlags.SpringColor:
				case CustomizationFlags.StrutColor:
				case CustomizationFlags.CalliperColor:
					return new CarPaintHolder(CustomizationFlags.None, 6, DEFAULT_GENERIC_COLOR); // 6 means metal in the db
			}

			// Flags outside the listed groups, such as composites, get the generic default.
			return new CarPaintHolder(CustomizationFlags.None, 6, DEFAULT_GENERIC_COLOR); // 6 means metal in the db
		}
		
		/// <summary>
		/// Repairs stored paint in place against the database: ids that no longer exist are
		/// replaced and invalid colours reset to defaults. Since GetPaint may return a part's
		/// cached override, that override is repaired too. Flags with no stored paint are skipped.
		/// </summary>
		private void CheckColors(DB.Meta.PlayerCar car, DB.BaseModel model)
		{
			// check all of flags from first to last
			var flags = (CustomizationFlags[])Enum.GetValues(typeof(CustomizationFlags));
			foreach (var flag in flags)
			{
				if (flag == CustomizationFlags.None)
				{
					continue;
				}

				if (flag > CustomizationFlags.AllColors)
				{
					// all flags that greater than AllColors not concern this method 
					break;
				}

				var paint = GetPaint(flag);
				if (paint is null)
				{
					// could not change default settled values
					continue;
				}

				// check part 1 flags
				if (flag >= CustomizationFlags.ChassisColor && flag <= CustomizationFlags.RearLightsColor)
				{
					// body color flags: default color, default duo color (if exist), default specular color (if exist)
					if (paint.id.HasValue && model.GetById<DB.Meta.CarColorMeta>(paint.id.Value) is null)
					{
						paint.id = car.defaultColorId;
					}
					// Only the duo and specular colours are checked for body flags; the main
					// colour is left as stored, and a null value stays null.
					if (paint.duoColor.HasValue && !paint.duoColor.Value.IsValid())
					{
						paint.duoColor = car.defaultDuoColor;
					}
					if (paint.specColor.HasValue && !paint.specColor.Value.IsValid())
					{
						paint.specColor = car.defaultSpecularColor;
					}
				}
				else if (flag == CustomizationFlags.SteeringWheelSpokesColor ||
						 flag == CustomizationFlags.ShifterColor ||
						 flag == CustomizationFlags.HandbrakeColor)
				{
					if (paint.color.HasValue && !paint.color.Value.IsValid())
					{
						paint.color = DEFAULT_GENERIC_COLOR;
					}
				}
				else if (flag == CustomizationFlags.SteeringWheelCoverColor ||
						 flag == CustomizationFlags.RightSeatBaseColor ||
						 flag == CustomizationFlags.RightSeatCushionColor ||
						 flag == CustomizationFlags.LeftSeatBaseColor ||
						 flag == CustomizationFlags.LeftSeatCushionColor)
				{
					if (paint.color.HasValue && !paint.color.Value.IsValid())
					{
						paint.color = DEFAULT_INTERIOR_ALCANTAR_COLOR;
					}
				}
				else if (flag >= CustomizationFlags.FrontWheelRimsColor &&
						 flag <= CustomizationFlags.RearWheelSpokesColor)
				{
					// wheel color flags: default material
					if (flag == CustomizationFlags.FrontWheelRimsColor || flag == CustomizationFlags.RearWheelRimsColor)
					{
						// Rims and spokes are checked against separate tables, so a valid rim id
						// can still be reset when it is stored for a spoke.
						if (paint.id.HasValue && model.GetById<DB.Meta.WheelRimColorMeta>(paint.id.Value) is null)
						{
							paint.id = 1;	// metallic
						}
					}
					else
					{
						if (paint.id.HasValue && model.GetById<DB.Meta.WheelSpokeColorMeta>(paint.id.Value) is null)
						{
							paint.id = 1;	// metallic
						}
					}
				}
				else if (flag >= CustomizationFlags.TireSticker1 &&
						 flag <= CustomizationFlags.TireSticker3)
				{
					// sticker color flags: default color
					if (paint.color.HasValue && !paint.color.Value.IsValid())
					{
						paint.color = DEFAULT_TIRE_STICKER_COLOR;
					}
				}
				else if (flag >= CustomizationFlags.ArmColor &&
						 flag <= CustomizationFlags.CalliperColor)
				{
					// suspension color flags
					if (paint.color.HasValue && !paint.color.Value.IsValid())
					{
						paint.color = DEFAULT_GENERIC_COLOR;
					}
				}
				// check part 2 flags
				else if (flag >= CustomizationFlags.FrontLightsGlassColor &&
						 flag <= CustomizationFlags.WindowsColor)
				{
					// Window and both light-glass flags share the glass colour table.
					if (paint.id.HasValue && model.GetById<DB.Meta.GlassColorMeta>(paint.id.Value) is null)
					{
						paint.id = 1;	// default index
					}
				}
				else if (flag == CustomizationFlags.SmokeColor)
				{
					if (paint.id.HasValue && model.GetById<DB.Meta.SmokeColorMeta>(paint.id.Value) is null)
					{
						paint.id = 1;	// default index
					}
				}
			}
		}

		/// <summary>
		/// Returns false only when car or model is null. Otherwise it repairs colours, clears parts
		/// if the database rejects the set for this car, and returns true in both cases.
		/// </summary>
		public bool IsCorrectForCar(DB.Meta.PlayerCar car, DB.BaseModel model) {
			if (car == null || model == null)
				return false;

			CheckColors(car, model);

			if (!CarPartDatabase.IsValid(car.id, parts)) {
				parts.Clear();
				return true;
			}
			return true;
		}
	}

	/// <summary>
	/// Material values that travel through XML and Unity serialization. Nullable colours and a list
	/// of ShaderParameter subclasses are kept in Unity-serializable mirror fields that the
	/// serialization callbacks fill and read back.
	/// </summary>
	[Serializable]
	public class MaterialParameters : ICloneable, ISerializationCallbackReceiver {
		[UnityEngine.SerializeField] private UniversalShaderParameter[] m_shaderParams;
		[UnityEngine.SerializeField] private Color32NullableSupport m_color = new Color32NullableSupport();

		/// <summary>
		/// Not in XML directly; xmlColor carries it as a string attribute.
		/// </summary>
		[XmlIgnore] public Nullable<Color32> color; // for runtime use
		
		public List<ShaderParameter> shaderParams = new List<ShaderParameter>();
		[XmlAttribute] public string[] shaderKeywords = new string[0];
		[XmlIgnore] public Texture texture = null; // for runtime use
		[XmlAttribute, DefaultValue("")] public string mainTexturePath;

		/// <summary>
		/// XML form of color; the getter and setter convert through XmlTools, so setting it
		/// replaces color.
		/// </summary>
		[XmlAttribute("color")]
		public string xmlColor
		{
			get => DB.XML.XmlTools.ColorToString(color);
			set => color = DB.XML.XmlTools.ParseColor(value);
		}

		/// <summary>
		/// Copies colour, texture path, shader parameters (each cloned) and keywords. The runtime
		/// texture is not copied, and an empty mainTexturePath stays null in the clone.
		/// </summary>
		public object Clone() {
			var clone = new MaterialParameters();
			
			if (color.HasValue)
				clone.color = color.Value;

			if (!string.IsNullOrEmpty(mainTexturePath))
				clone.mainTexturePath = string.Copy(mainTexturePath);

			clone.shaderParams = new List<ShaderParameter>();
			foreach (ShaderParameter param in shaderParams)
				clone.shaderParams.Add(param.MemberwiseClone() as ShaderParameter);
			clone.shaderKeywords = new string[shaderKeywords.Length];
			shaderKeywords.CopyTo(clone.shaderKeywords, 0);
			
			return clone;
		}

		/// <summary>
		/// Unity calls this before writing the object. The mirror array is resized to the list
		/// length and existing elements are reused, with new ones created where a slot is null.
		/// </summary>
		public void OnBeforeSerialize() {
			m_color.InitFrom(color);

			Array.Resize(ref m_shaderParams, shaderParams.Count);
			for (int i = 0; i < shaderParams.Count; i++) {
				if (m_shaderParams[i] == null)
					m_shaderParams[i] = new UniversalShaderParameter();
				m_shaderParams[i].InitFrom(shaderParams[i]);
			}
		}

		/// <summary>
		/// Rebuilds the typed parameter list from the mirror array after Unity loads it; a missing
		/// array leaves the list empty.
		/// </summary>
		public void OnAfterDeserialize() {
			color = m_color.GetNullable();

			shaderParams.Clear();
			if (m_shaderParams != null) {
				for (int i = 0; i < m_shaderParams.Length; i++) {
					shaderParams.Add(m_shaderParams[i].GetTypedShaderParameter());
				}
			}
		}
	}

	/// <summary>
	/// Bit flags on a long. CheckColors and ApplyColorSettings walk these values in Enum.GetValues
	/// order, which sorts by unsigned value, and use range comparisons on them, so each group's bit
	/// positions and order matter.
	/// </summary>
	[Flags]
	public enum CustomizationFlags : long {
		None = 0,
		
		ChassisColor = 1L,
		RampColor = 1L << 1,
		RollCageColor = 1L << 2,
		/// <summary>
		/// From here to bit 22 the shifts are int literals, which is fine up to bit 30; a member at
		/// bit 31 or higher written this way would come out negative, which is why the later
		/// members use 1L.
		/// </summary>
		FrontBumperColor = 1 << 3,
		RearBumperColor = 1 << 4,
		SkirtsColor = 1 << 5,
		DoorsColor = 1 << 6,
		RoofColor = 1 << 7,
		SideMirrorsColor = 1 << 8,
		HoodColor = 1 << 9,
		TrunkColor = 1 << 10,
		SpoilerColor = 1 << 11,
		FendersColor = 1 << 12,
		FrontLightsColor = 1 << 13,
		RearLightsColor = 1 << 14,

		SteeringWheelSpokesColor = 1 << 15,
		SteeringWheelCoverColor = 1 << 16,
		ShifterColor = 1 << 17,
		HandbrakeColor = 1 << 18,
		RightSeatBaseColor = 1 << 19,
		RightSeatCushionColor = 1 << 20,
		LeftSeatBaseColor = 1 << 21,
		LeftSeatCushionColor = 1 << 22,

		FrontWheelRimsColor = 1L << 23,
		FrontWheelSpokesColor = 1L << 24,
		RearWheelRimsColor = 1L << 25,
		RearWheelSpokesColor = 1L << 26,

		TireSticker1 = 1L << 27,
		TireSticker2 = 1L << 28,
		TireSticker3 = 1L << 29, // NOT SUPPORTED yet!

		ArmColor = 1L << 30,
		SpringColor = 1L << 31,
		StrutColor = 1L << 32,
		CalliperColor = 1L << 33,

		FrontLightsGlassColor = 1L << 34,
		RearLightsGlassColor = 1L << 35,
		WindowsColor = 1L << 36,

		SmokeColor = 1L << 37,

		/// <summary>
		/// Non-colour bits above AllColors; the colour loops stop once they pass AllColors, so
		/// these are never treated as colours.
		/// </summary>
		BodyParts = 1L << 38,
		Vinyls = 1L << 39,
		Wheels = 1L << 40,

		/// <summary>
		/// Composite values sort among the single bits, e.g. AllBodyColors (bits 0 to 14) falls
		/// between RearLightsColor and SteeringWheelSpokesColor, which is why the colour loops
		/// exclude some composites by name.
		/// </summary>
		AllBodyColors = ChassisColor | RampColor | RollCageColor | FrontBumperColor | RearBumperColor | SkirtsColor
			| DoorsColor | RoofColor | SideMirrorsColor | HoodColor | TrunkColor | SpoilerColor | FendersColor
			| FrontLightsColor | RearLightsColor,

		AllRimColors = FrontWheelRimsColor | RearWheelRimsColor,
		AllSpokeColors = FrontWheelSpokesColor | RearWheelSpokesColor,
		/// <summary>
		/// TireSticker3 is not part of this mask or of AllColors.
		/// </summary>
		AllTireStickers = TireSticker1 | TireSticker2,

		AllSuspensionColors = ArmColor | SpringColor | StrutColor | CalliperColor,
		AllSuspensionAndWheelsColors = AllSuspensionColors | AllRimColors | AllSpokeColors | AllTireStickers,
		AllGlassColors = FrontLightsGlassColor | RearLightsGlassColor | WindowsColor,

		AllSeatsBaseColors = RightSeatBaseColor | LeftSeatBaseColor,
		AllSeatsCushionColors = RightSeatCushionColor | LeftSeatCushionColor,
		AllInteriorColors = SteeringWheelSpokesColor | SteeringWheelCoverColor | ShifterColor | HandbrakeColor
			| AllSeatsBaseColors | AllSeatsCushionColors,

		/// <summary>
		/// Upper bound for the colour loops: its highest bit is SmokeColor (37), so every single
		/// colour flag is at or below it and BodyParts and above are past it.
		/// </summary>
		AllColors = AllBodyColors | AllSpokeColors | AllRimColors | AllTireStickers | AllSuspensionColors
			| AllGlassColors | AllInteriorColors | SmokeColor,

		AllBody = BodyParts | Vinyls | AllColors,

		/// <summary>
		/// Every defined bit; ApplyVisual uses it to decide whether a call touches visuals at all.
		/// </summary>
		All = AllBody | AllColors | Wheels
	}

	/// <summary>
	/// Coarse colour categories; GetUnlockTypeFrom and CustomizationTypeToFlag map them onto unlock
	/// types and flags.
	/// </summary>
	public enum CustomizationType
	{
		BodyColor,
		RimColor,
		SpokesColor,
		SmokeColor,
		GlassColor,
	}
	
	public static readonly Color DEFAULT_GENERIC_COLOR = Color.white;
	public static readonly Color DEFAULT_SMOKE_COLOR = Color.white;
	public static readonly Color DEFAULT_GLASS_COLOR = Color.white;
	/// <summary>
	/// Dark grey with 55 of 255 in each channel, used for the steering wheel cover and seats.
	/// </summary>
	public static readonly Color DEFAULT_INTERIOR_ALCANTAR_COLOR = new Color32(55, 55, 55, 255);
	public static readonly Color DEFAULT_TIRE_STICKER_COLOR = Color.white;

	/// <summary>
	/// Filled by DependencyInjector in the constructor; every method that touches the database or
	/// prefs relies on this.
	/// </summary>
	[Dependency] private DB.BaseModel m_model;
	[Dependency] private GamePrefs m_prefs;

	public const string ProfilesFolder = "Profiles/";

	/// <summary>
	/// Setup actions keyed by lowercase node name, run by ParseExternalParts on externally loaded
	/// models.
	/// </summary>
	Dictionary<string, Action<RaceCar, GameObject>> m_parseJob = new Dictionary<string, Action<RaceCar, GameObject>>();

	/// <summary>
	/// Injection must come first so the fields are set before any apply call; parse jobs are
	/// registered once per manager.
	/// </summary>
	public CarVisualManager() {
		DependencyInjector.InjectObjectsInto(this);
		InitiateParseJobs();
	}

	public void SaveVisualSettingsForCar(int carId, VisualSettings settings) {
		m_prefs.carSettings.SetVisualForCar(carId, settings);
	}

	public void SetVisualSettingsForCar(int carId, VisualSettings settings) {
		m_prefs.carSettings.SetVisualWithoutSave(carId, settings);
	}

	/// <summary>
	/// Applies the parts of visualSettings selected by applyFlags to car. A call is skipped while
	/// the car is still loading an earlier visual. Exceptions from the steps are logged with the
	/// last step started rather than rethrown.
	/// </summary>
	public void ApplyVisual(CustomizationFlags applyFlags, RaceCar car, VisualSettings visualSettings, 
	                        ProfilesInfo.Profile profile = null) {
		if (applyFlags == CustomizationFlags.None) {
			return;
		}
		if (car == null || visualSettings == null) {
			GameLog.Print(AlertLevel.Error, "CarVisualManager", "Null car or settings");
			return;
		}

		// Every defined flag lies inside All, so any non-empty call that gets here counts as
		// visual and takes the loading guard.
		bool isVisual = (applyFlags & CustomizationFlags.All) != CustomizationFlags.None;
		if (isVisual && car.IsLoadingVisualInProgress) {
			Debug.LogWarning($"Car '{car.name}'[{(int)applyFlags}] is loading visual[{car.LastLoadVisualHash}]. Call skipped!");
			return;
		}
		if (isVisual) {
			car.StartLoadingVisual((int)applyFlags);
		}

		CustomizationFlags lastExecutedStep = CustomizationFlags.None;
		// Order matters: body parts set car.vinylsNotSupport, which ApplyVinyls reads, and reset
		// the kit wheel ids before ApplyWheelParts reads them.
		try {
			if (applyFlags.HasFlag(CustomizationFlags.BodyParts)) {
				lastExecutedStep = CustomizationFlags.BodyParts;
				ApplyBodyParts(car, visualSettings, profile);
			}
			if (applyFlags.HasFlag(CustomizationFlags.Wheels)) {
				lastExecutedStep = CustomizationFlags.Wheels;
				ApplyWheelParts(car, visualSettings);
			}
			if (applyFlags.HasFlag(CustomizationFlags.Vinyls)) {
				lastExecutedStep = CustomizationFlags.Vinyls;
				ApplyVinyls(car, visualSettings);
			}
			// Colours run last and on every call; only the colour bits set in applyFlags are
			// painted, and this step has its own error handling.
			ApplyColorSettings(car, visualSettings, applyFlags);
		} catch (Exception ex) {
			GameLog.Print(AlertLevel.Error, "CarVisualManager", 
				$"Error apply visual settings: {ex.Message} ({lastExecutedStep})");
		}
	}

	/// <summary>
	/// Walks single colour flags from lowest to highest and sends each one set in flags to its
	/// paint method. An exception stops the rest of the walk and is logged with the flag being
	/// handled.
	/// </summary>
	private void ApplyColorSettings(RaceCar car, VisualSettings settings, CustomizationFlags flags) {
		CustomizationFlags step = CustomizationFlags.None;
		try {
			// Enum.GetValues also returns composite masks. Those that sort inside a group's range
			// are excluded by name in the tests below; the others match no branch.
			foreach (CustomizationFlags part in (CustomizationFlags[])Enum.GetValues(typeof(CustomizationFlags))) {
				if (part == CustomizationFlags.None)
					continue;
				if (part > CustomizationFlags.AllColors)
					break; // all flags that greater than AllColors not concern this method 

				step = part;
				// Composite exclusions by example: AllSeatsBaseColors (bits 19 and 21),
				// AllSeatsCushionColors (20 and 22), AllRimColors (23 and 25) and AllTireStickers
				// (27 and 28) each fall inside the range of their group.
				if (part >= CustomizationFlags.ChassisColor && part <= CustomizationFlags.RearLightsColor 
				    && part != CustomizationFlags.AllBodyColors) {
					if (flags.HasFlag(part))
						ApplyBodyPaint(car, settings, part);
				}
				else if (part >= CustomizationFlags.SteeringWheelSpokesColor && part <= CustomizationFlags.LeftSeatCushionColor 
				    && part != CustomizationFlags.AllSeatsBaseColors && part != CustomizationFlags.AllSeatsCushionColors) {
					if (flags.HasFlag(part))
						ApplyInteriorPaint(car, settings, part);
				}
				else if (part >= CustomizationFlags.FrontWheelRimsColor && part <= CustomizationFlags.RearWheelSpokesColor 
				    && part != CustomizationFlags.AllRimColors && part != CustomizationFlags.AllSpokeColors) {
					// Any set rim or spoke flag repaints all four wheel slots, so ApplyWheelPaint
					// can run up to four times in one call.
					if (flags.HasFlag(part))
						ApplyWheelPaint(car, settings);
				}
				else if (part >= CustomizationFlags.TireSticker1 && part <= CustomizationFlags.TireSticker3 
				    && part != CustomizationFlags.AllTireStickers) {
					if (flags.HasFlag(part))
						ApplyTireStickerPaint(car, settings, part);
				}
				else if (part >= CustomizationFlags.ArmColor && part <= CustomizationFlags.CalliperColor 
				    && part != CustomizationFlags.AllSuspensionColors) {
					if (flags.HasFlag(part))
						ApplySuspensionPaint(car, settings, part);
				}
				else if (part >= CustomizationFlags.FrontLightsGlassColor && part <= CustomizationFlags.WindowsColor 
				    && part != CustomizationFlags.AllGlassColors) {
					if (flags.HasFlag(part))
						ApplyGlassPaint(car, settings, part);
				}
				else if (part == CustomizationFlags.SmokeColor) {
					if (flags.HasFlag(part))
						ApplySmokePaint(car, settings);
				}
			}
		} catch (Exception ex) {
			GameLog.Print(AlertLevel.Error, "CarVisualManager", 
				$"An error occured while applying body part color: {ex.Message} ({step})");
		}
	}

	/// <summary>
	/// Resolves equipped parts into a slot-to-path map, runs their commands and colour overrides,
	/// loads every slot, then adds the fixed suspension, shadow and camera parts. When any path is
	/// rooted (an external model) the stock substitutions are skipped and external nodes are set up
	/// afterwards.
	/// </summary>
	private void ApplyBodyParts(RaceCar car, VisualSettings settings, ProfilesInfo.Profile profile = null) {
		car.carModel.ApplyVinylTextures();

		// Every slot the model knows starts as null, so a slot with no equipped part is loaded
		// with a null path.
		Dictionary<TypeID, string> partsIndexes = new Dictionary<TypeID, string>();
		foreach (TypeID current in car.carModel.GetPartTypes()) {
			partsIndexes.Add(current, null);
		}

		// Resets kit wheels before part commands run, so an id left over from an earlier apply
		// does not carry over into ApplyWheelParts.
		settings.kitFrontWheels = 0;
		settings.kitRearWheels = 0;

		// Defaults are equipped when nothing is stored, or for a network car whose parts are still
		// pending in networkparts.
		bool useDefault = settings.parts.Count == 0;
		useDefault |= car.isNetworkCar && settings.networkparts.Count > 0;

		if (useDefault) {
			CarPartDatabase.EquipDefaults(car.metaInfo.id, settings.parts);
		} else {
			CarPartDatabase.EquipStockInterior(car.metaInfo.id, settings.parts);
		}

		List<CarPart> partList = CarPartDatabase.ConvertToPartList(settings.parts, true);

		// Applying the profile with resetCarDesc true rebuilds the car description before GetDesc
		// below, so part commands start from the profile's values.
		if (car.profileMetaInfo != null) {
			ApplyProfile(car, car.profileMetaInfo.id, profile, true);
		}

		BaseCar.Desc desc = car.GetDesc();
		
		car.vinylsNotSupport = false;
		foreach (CarPart part in partList) {
			// A null entry when custom parts were stored means the set cannot be resolved: parts
			// are cleared and the method starts over. The second pass has an empty set, takes the
			// defaults branch and skips nulls, so it recurses at most once.
			if (part == null) {
				if (useDefault) {
					continue;
				}
				settings.parts.Clear();
				ApplyBodyParts(car, settings, profile);
				return;
			}
			
			// A built-in wing goes into the chassis slot; an external wing keeps its own type.
			string crookedPartType = CrookedPartType(part);
			
			if (part.vinylsNotSupport) {
				car.vinylsNotSupport = true;
			}

			string path = string.Empty;
			if (!string.IsNullOrEmpty(part.prefab)) {
				// Example: prefab "bumperfront/bf_01" with type "bumperfront" is stored as
				// "bf_01".
				path = FixPartPath(part.prefab, crookedPartType);
				if (!string.IsNullOrEmpty(path)) {
					partsIndexes[new TypeID(crookedPartType)] = path;
				}
			}
			
			// Submodels fill their own slots; a later part or submodel of the same type overwrites
			// an earlier path.
			foreach (var sub in part.submodels) {
				if (string.IsNullOrEmpty(sub.prefab)) {
					continue;
				}
				path = FixPartPath(sub.prefab, sub.type);
				if (!string.IsNullOrEmpty(path)) {
					partsIndexes[new TypeID(sub.type)] = path;
				}
			}

			// Commands can change the car, settings and the shared description, which is written
			// back once after the loop.
			if (part.cmds != null) {
				foreach (var cmd in part.cmds) {
					cmd.Apply(car, settings, desc);
				}
			}
			
			if (part.colorOverrides != null) {
				foreach (var colorOverride in part.colorOverrides) {
					colorOverride.Apply();
				}
			}
		}

		car.SetDesc(desc);

		// Path.IsPathRooted is false for null and for resource-relative names, so any absolute
		// file path marks the set as external.
		bool containsExternal = false;
		foreach (string value in partsIndexes.Values) {
			containsExternal = Path.IsPathRooted(value);
			if (containsExternal) {
				break;
			}
		}
		// Suspension and blob shadow are loaded with fixed arguments below, so they are taken out
		// of the generic loop.
		if (partsIndexes.ContainsKey(SuspensionId)) {
			partsIndexes.Remove(SuspensionId);
		}
		if (partsIndexes.ContainsKey(BlobShadowTypeId)) {
			partsIndexes.Remove(BlobShadowTypeId);
		}
		if (!containsExternal) {
			// For built-in models an empty interior slot falls back to the "stock" interior.
			if (!partsIndexes.ContainsKey(CarVisualManager.InteriorId) || partsIndexes[CarVisualManager.InteriorId] == null) {
				partsIndexes[CarVisualManager.InteriorId] = "stock";
			}
			// A wing path, when present, replaces the chassis path, and the wing slot is not
			// loaded separately.
			if (partsIndexes.TryGetValue(WingTypeId, out string value2) && value2 != null) {
				partsIndexes.Remove(WingTypeId);
				partsIndexes[ChassisId] = value2;
			}
		}

		// The third argument is true for rooted paths and for the interior slot.
		foreach (KeyValuePair<TypeID, string> part in partsIndexes) {
			car.carModel.LoadPart(part.Key, part.Value, Path.IsPathRooted(part.Value) || part.Key == InteriorId);
		}
		// External models get a null suspension path; built-in ones the fixed
		// "suspensionmacpherson" asset.
		car.carModel.LoadPart(SuspensionId, containsExternal ? null : "suspensionmacpherson", true);
		car.carModel.LoadPart(BlobShadowTypeId, "blobshadowcar", true);
		car.carModel.LoadPart(CamerasTypeId, "stock", true);

		// Runs after loading so that the external model's nodes exist in the car hierarchy.
		if (containsExternal) {
			ParseExternalParts(car, car.gameObject);
		}
	}

	/// <summary>
	/// Picks front and rear wheel part ids, loads rims, rotors and calipers, then tires, then
	/// sticker colours. Example: useKitWheels true with kitFrontWheels 0 and frontWheels 12 gives
	/// 12; if frontWheels is also 0, the car's default wheel id is used.
	/// </summary>
	private void ApplyWheelParts(RaceCar car, VisualSettings settings) {
		int kitFrontWheels = (settings.useKitWheels && settings.kitFrontWheels != 0) ? settings.kitFrontWheels : settings.frontWheels;
		int kitRearWheels = (settings.useKitWheels && settings.kitRearWheels != 0) ? settings.kitRearWheels : settings.rearWheels;

		// A missing part is logged and that axle keeps whatever rim it had.
		CarPart partById = CarPartDatabase.GetPartById(kitFrontWheels == 0 ? car.metaInfo.defaultWheelId : kitFrontWheels);
		CarPart partById2 = CarPartDatabase.GetPartById(kitRearWheels == 0 ? car.metaInfo.defaultWheelId : kitRearWheels);
		
		if (partById != null) {
			car.carModel.LoadWheel(CarWheelID.F, RimId, FixRimPath(partById.prefab), null);
		} else {
			Debug.LogError($"Could not load front wheel id: {kitFrontWheels}");
		}
		
		if (partById2 != null) {
			car.carModel.LoadWheel(CarWheelID.R, RimId, FixRimPath(partById2.prefab), null);
		} else {
			Debug.LogError($"Could not load front wheel id: {kitRearWheels}");
		}

		// Rotor and caliper assets are fixed at index 0 for both axles.
		car.carModel.LoadWheel(CarWheelID.F_AND_R, BrakeRotorId, "rotor_" + 0, null);
		car.carModel.LoadWheel(CarWheelID.F_AND_R, BrakeCaliperId, "caliper_" + 0, null);

		// Tires are loaded after the rims, and the sticker colours below are applied to the tire
		// parts just loaded.
		LoadTires(car, CarWheelID.F, settings);
		LoadTires(car, CarWheelID.R, settings);

		ApplyTireStickerPaint(car, settings, CustomizationFlags.TireSticker1);
		ApplyTireStickerPaint(car, settings, CustomizationFlags.TireSticker2);
	}
	
	/// <summary>
	/// Re-applies the car's current profile without resetting its description; does nothing if the
	/// car has no profile.
	/// </summary>
	public void ApplyWheelSizeUpdate(RaceCar car, ProfilesInfo.Profile profile) {
		if (car != null && car.profileMetaInfo != null) {
			ApplyProfile(car, car.profileMetaInfo.id, profile, false);
		}
	}

	/// <summary>
	/// Attaches fresh tire materials built from stored or given settings to the tire parts already
	/// loaded, then re-applies sticker colours. Nothing happens when no settings are found.
	/// </summary>
	public void ApplyAllTires(RaceCar car, VisualSettings overrideSettings = null) {
		if (car == null)
		{
			return;
		}
		var settings = overrideSettings == null ? m_prefs.carSettings.GetVisualForCar(car.metaInfo.id) : overrideSettings;
		
		if (settings == null)
		{
			return;
		}

		foreach (var wheel in car.carModel.carWheels)
		{
			var tire = wheel.tirePart;
			if (tire == null)
			{
				continue;
			}
			// A wheel counts as front when all its id bits lie within F, e.g. FL and FR; every
			// other wheel uses the rear settings.
			tire.material = ((CarWheelID.F & wheel.id) == wheel.id) ? new TirePartMaterial(settings.frontTire) : new TirePartMaterial(settings.rearTire);
		}
		ApplyTireStickerPaint(car, settings, CustomizationFlags.TireSticker1);
		ApplyTireStickerPaint(car, settings, CustomizationFlags.TireSticker2);
	}

	/// <summary>
	/// Loads left and right tires for one axle with a shared material. F and FRONT pick the front
	/// settings, R and REAR the rear ones; other ids load nothing.
	/// </summary>
	private void LoadTires(RaceCar car, CarWheelID wheelIds, VisualSettings settings) {
		if (settings.winterTires) {
			switch (wheelIds)
			{
				case CarWheelID.FRONT:
				case CarWheelID.F:
				{
					TirePartMaterial material = null;
					if (settings.frontTire != null)
					{
						// The winter grip is set on a copy, so the stored grip type is kept for
						// when winter tires are turned off. A null tire setting gives a null
						// material.
						TireVisualSettings tireFront = settings.frontTire.Copy();
						tireFront.ProtectorGrip = TyreProtectorGripType.Winter;
						material = GetTireMaterial(tireFront);
					}

					car.carModel.LoadWheel(CarWheelID.FL, TireId, "tire__l", material);
					car.carModel.LoadWheel(CarWheelID.FR, TireId, "tire__r", material);
					break;
				}
				case CarWheelID.REAR:
				case CarWheelID.R:
				{
					TirePartMaterial material = null;
					if (settings.rearTire != null)
					{
						TireVisualSettings tireRear = settings.rearTire.Copy();
						tireRear.ProtectorGrip = TyreProtectorGripType.Winter;
						material = GetTireMaterial(tireRear);
					}

					car.carModel.LoadWheel(CarWheelID.RL, TireId, "tire__l", material);
					car.carModel.LoadWheel(CarWheelID.RR, TireId, "tire__r", material);
					break;
				}
			}
			
			return;
		}

		switch (wheelIds)
		{
			case CarWheelID.FRONT:
			case CarWheelID.F:
			{
				// The settings object is passed by reference here, so later grip or logo edits in
				// VisualSettings show on the next ApplyCustomize.
				var material = GetTireMaterial(settings.frontTire);
				car.carModel.LoadWheel(CarWheelID.FL, TireId, "tire__l", material);
				car.carModel.LoadWheel(CarWheelID.FR, TireId, "tire__r", material);
				break;
			}
			case CarWheelID.REAR:
			case CarWheelID.R:
			{
				var material = GetTireMaterial(settings.rearTire);
				car.carModel.LoadWheel(CarWheelID.RL, TireId, "tire__l", material);
				car.carModel.LoadWheel(CarWheelID.RR, TireId, "tire__r", material);
				break;
			}
		}
	}

	private TirePartMaterial GetTireMaterial(TireVisualSettings tireVisualSettings)
	{
		return new TirePartMaterial(tireVisualSettings);
	}

	/// <summary>
	/// Maps a friction value within [minValue, maxValue] linearly onto grip types 0..3 and stores
	/// it. Example: value 1.1 with range 0.8..1.2 gives 0.75 * 3 = 2.25, rounded to 2, NormalGrip;
	/// values outside the range clamp to Worn or HighestGrip.
	/// </summary>
	public void SetFrictionParams(RaceCar car, CarWheelID axle, float value, float minValue, float maxValue)
	{
		// convert a value to following format [0, 3]
		int Convert()
		{
			int minGrip = (int)TyreProtectorGripType.Worn;
			int maxGrip = (int)TyreProtectorGripType.HighestGrip;
			
			return Mathf.Clamp(Mathf.RoundToInt((value - minValue) / (maxValue - minValue) * (maxGrip - minGrip) + minGrip), minGrip, maxGrip);
		}

		SetTyreGripType(car, axle, (TyreProtectorGripType)Convert());
	}

	/// <summary>
	/// Changes the grip of the stored settings and writes them back without saving. Only FRONT,
	/// REAR and F_AND_R change a tire; for other ids the settings are written back unchanged.
	/// </summary>
	public void SetTyreGripType(RaceCar car, CarWheelID axle, TyreProtectorGripType gripType)
	{
		var visualSetting = m_prefs.carSettings.GetVisualForCar(car.metaInfo.id);
		switch (axle)
		{
			case CarWheelID.FRONT:
				visualSetting.frontTire.ProtectorGrip = gripType;
				break;
			case CarWheelID.REAR:
				visualSetting.rearTire.ProtectorGrip = gripType;
				break;
			case CarWheelID.F_AND_R:
				visualSetting.rearTire.ProtectorGrip = gripType;
				visualSetting.frontTire.ProtectorGrip = gripType;
				break;
		}

		m_prefs.carSettings.SetVisualWithoutSave(car.metaInfo.id, visualSetting);
	}

	/// <summary>
	/// Integer maths: the multiplier in hundredths is divided by stepFriction, truncated, then
	/// multiplied by 10. Example with stepFriction 5: 1.27 gives 127 / 5 = 25, then 250, which is
	/// clamped to the configured range.
	/// </summary>
	public static int GetTyreIndex(float frictionMultiplier)
	{
		var config = ScriptableSingleton<TiresConfig>.instance;
		int act = Mathf.RoundToInt(frictionMultiplier * 100) / config.stepFriction * 10;
		return Mathf.Clamp(act, config.minFriction, config.maxFriction);
	}

	/// <summary>
	/// Replaces the car's livery layers with the stored ones. If the viewer may not see this car's
	/// vinyls, the call returns before touching the livery, so existing layers stay.
	/// </summary>
	public void ApplyVinyls(RaceCar car, VisualSettings visualSettings) {
		if (car == null) {
			return;
		}
		var livery = car.carModel?.livery;
		if (livery == null || visualSettings == null || visualSettings.vinylLayers == null) {
			return;
		}

		if (!CanApplyVinylsForNetworkCar(car)) {
			return;
		}

		// Layers are removed before the support check, so a car whose parts do not support vinyls
		// ends with an empty livery.
		livery.RemoveAllLayers();
		if (car.vinylsNotSupport) {
			return;
		}
		
		for (int i = 0; i < visualSettings.vinylLayers.Count; i++) {
			var layer = visualSettings.vinylLayers[i];
			// Null layers and layers whose vinyl id is unknown to the meta provider are skipped
			// without error.
			if (layer != null && Singleton<VinylMetaProvider>.instance.meta.GetVinylById(layer.rawId) != null) {
				livery.AddLayer(layer);
			}
		}
	}

	/// <summary>
	/// Decides whether vinyls are shown on a car. Local cars and the local network player pass;
	/// missing player data, the player's own opt-out or a report against them block. Overlay
	/// restrictions allow only friends when friend content is permitted; otherwise the global show
	/// option decides.
	/// </summary>
	private bool CanApplyVinylsForNetworkCar(RaceCar car) {
		if (car == null) {
			return false;
		}
		if (!car.isNetworkCar) {
			return true;
		}

		var networkPlayer = car.networkPlayer;
		if (networkPlayer == null || networkPlayer.PlayerProperties == null || networkPlayer.PlayerProperties.IsShowVinylsDisabled) {
			return false;
		}
		if (networkPlayer.IsLocal) {
			return true;
		}
		
		var playerId = networkPlayer.PlayerId;
		// Reported players are stored by string form of their id.
		if (NetworkGame.reportedByVinylsPlayers.Contains(playerId.ToString())) {
			return false;
		}

		var overlay = GameOverlay.Overlay.instance;
		var vinylsShowOption = m_prefs.globals.vinylsShowOption;

		// When the overlay blocks the player or restricts content, the show option is not
		// consulted at all.
		if (IsOverlayDisableVinyls(playerId, overlay)) {
			bool isFriend = overlay.IsFriend(playerId);
			bool friendUGC = overlay.IsFriendShowUGCAllowed;
			return isFriend & friendUGC;
		}
		
		// CurrentPlatform shows vinyls only from players on the viewer's own platform; unknown
		// options hide them.
		switch (vinylsShowOption) {
			case PrefsModels.GlobalModel.VinylsShowOptions.NotShow:
				return false;
			case PrefsModels.GlobalModel.VinylsShowOptions.CurrentPlatform:
				var currentPlatform = overlay.GetPlatform();
				return playerId.platform == currentPlatform;
			case PrefsModels.GlobalModel.VinylsShowOptions.All:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// True when the player is blocked, or when in the synced freeride mode while user-generated
	/// content is restricted.
	/// </summary>
	private bool IsOverlayDisableVinyls(GameOverlay.PlayerId playerId, GameOverlay.IGameOverlay overlay)
	{
		if (overlay.IsBlockedUser(playerId)) {
			return true;
		}
		if (States.current is SyncNetFreerideRaceModeState && overlay.IsUserGeneratedContentRestricted) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Paints one body slot with the stored colour or the car's default. The ramp flag goes to the
	/// generic paint colour; every other body flag goes to its slot from FlagToMaterialType with a
	/// paint type derived from the stored id.
	/// </summary>
	private void ApplyBodyPaint(RaceCar car, VisualSettings settings, CustomizationFlags flag)
	{
		var paint = settings.GetPaint(flag);
		CarPaintType type = ConvertToCarPaintType(paint?.id ?? 1); // 1 means metal in the database

		// default color
		var color = paint?.color ?? car.metaInfo.defaultColor;
		HSBColor halColor = new HSBColor(color);

		if (flag == CustomizationFlags.RampColor)
		{
			car.carModel.SetGenericPaintColor(halColor);
		}
		else
		{
			car.carModel.SetBodyPartPaint(halColor, type, FlagToMaterialType(flag));
		}
	}

	/// <summary>
	/// Paints an interior slot. Spokes, shifter and handbrake use the InterorParts group and
	/// default to white; the cover and seats use the alcantara groups and the dark grey default.
	/// </summary>
	private void ApplyInteriorPaint(RaceCar car, VisualSettings settings, CustomizationFlags flag)
	{
		var paint = settings.GetPaint(flag);
		var materialType = FlagToMaterialType(flag);

		// 6 means metal in the dataabse tab 'colors'
		var typeId = InterorParts;
		Color defaultColor = DEFAULT_GENERIC_COLOR;
		switch (flag)
		{
			case CustomizationFlags.SteeringWheelSpokesColor:
			case CustomizationFlags.ShifterColor:
			case CustomizationFlags.HandbrakeColor:
				{
					typeId = InterorParts;
					break;
				}
			case CustomizationFlags.SteeringWheelCoverColor:
			case CustomizationFlags.RightSeatBaseColor:
			case CustomizationFlags.LeftSeatBaseColor:
				{
					typeId = Alcantar1;
					defaultColor = DEFAULT_INTERIOR_ALCANTAR_COLOR;
					break;
				}
			case CustomizationFlags.RightSeatCushionColor:
			case CustomizationFlags.LeftSeatCushionColor:
				{
					typeId = Alcantar2;
					defaultColor = DEFAULT_INTERIOR_ALCANTAR_COLOR;
					break;
				}
		}

		var color = paint?.color ?? defaultColor;
		HSBColor halColor = new HSBColor(color);

		// The paint type is fixed to Default, so a stored paint id has no effect on interior
		// slots.
		car.carModel.SetInteriorPaint(halColor, CarPaintType.Default, materialType, typeId);
	}

	/// <summary>
	/// Paints rims and spokes on both axles in one call. Missing entries fall back to the car's
	/// front rim defaults for every material and for rim colours, and to front spoke defaults for
	/// spoke colours.
	/// </summary>
	private void ApplyWheelPaint(RaceCar car, VisualSettings settings) {	
		var colorsFrontRim = settings.GetPaint(CustomizationFlags.FrontWheelRimsColor);
		var colorsRearRim = settings.GetPaint(CustomizationFlags.RearWheelRimsColor);
		var colorsFrontSpoke = settings.GetPaint(CustomizationFlags.FrontWheelSpokesColor);
		var colorsRearSpoke = settings.GetPaint(CustomizationFlags.RearWheelSpokesColor);
		var defaultColorsFront = car.metaInfo.defaultWheelsColors.defaultFrontRimColors;
		var defaultColorsFrontSpoke = car.metaInfo.defaultWheelsColors.defaultFrontSpokeColors;

		CarPaintType type = ConvertToCarPaintType(colorsFrontRim?.id ?? defaultColorsFront.defaultMaterial);
		CarPaintType frontSpokeType = ConvertToCarPaintType(colorsFrontSpoke?.id ?? defaultColorsFront.defaultMaterial);
		CarPaintType rearType = ConvertToCarPaintType(colorsRearRim?.id ?? defaultColorsFront.defaultMaterial);
		CarPaintType rearSpokeType = ConvertToCarPaintType(colorsRearSpoke?.id ?? defaultColorsFront.defaultMaterial);
		HSBColor frontRimHSB = new HSBColor(colorsFrontRim?.color ?? defaultColorsFront.defaultColor);
		HSBColor frontSpokeHSB = new HSBColor(colorsFrontSpoke?.color ?? defaultColorsFrontSpoke.defaultColor);
		HSBColor rearRimHSB = new HSBColor(colorsRearRim?.color ?? defaultColorsFront.defaultColor);
		HSBColor rearSpokeHSB = new HSBColor(colorsRearSpoke?.color ?? defaultColorsFrontSpoke.defaultColor);

		car.carModel.SetWheelPaint(frontRimHSB, type, RimId, CarWheelID.F);
		car.carModel.SetWheelPaint(frontSpokeHSB, frontSpokeType, SpokeId, CarWheelID.F);
		car.carModel.SetWheelPaint(rearRimHSB, rearType, RimId, CarWheelID.R);
		car.carModel.SetWheelPaint(rearSpokeHSB, rearSpokeType, SpokeId, CarWheelID.R);
	}

	/// <summary>
	/// Missing paint falls back to the sticker default colour.
	/// </summary>
	private void ApplyTireStickerPaint(RaceCar car, VisualSettings settings, CustomizationFlags flag)
	{
		var paint = settings.GetPaint(flag);

		// default color
		var color = paint?.color ?? DEFAULT_TIRE_STICKER_COLOR;
		HSBColor halColor = new HSBColor(color);

		// Every flag other than TireSticker1, including TireSticker3, is routed to the second
		// sticker.
		car.carModel.SetTireStickerPaint(halColor, flag == CustomizationFlags.TireSticker1 ?
			TireStickerIndex.Sticker1 : TireStickerIndex.Sticker2);
	}

	/// <summary>
	/// Calliper colour goes to index 0 of the brake caliper slot. On the suspension slot, arm uses
	/// index 0, strut 1 and spring 2.
	/// </summary>
	private void ApplySuspensionPaint(RaceCar car, VisualSettings settings, CustomizationFlags flag)
	{
		var paint = settings.GetPaint(flag);

		// default color
		var color = paint?.color ?? DEFAULT_GENERIC_COLOR;
		HSBColor halColor = new HSBColor(color);

		if (flag == CustomizationFlags.CalliperColor)
		{
			car.carModel.SetSuspensionPaint(halColor, 0, BrakeCaliperId);
		}
		else
		{
			int index = 0;
			if (flag == CustomizationFlags.StrutColor)
			{
				index = 1;
			}
			else if (flag == CustomizationFlags.SpringColor)
			{
				index = 2;
			}
			
			car.carModel.SetSuspensionPaint(halColor, index, SuspensionId);
		}
	}

	/// <summary>
	/// Window and light glass share the glass default; the flag picks both the material slot and
	/// the glass kind.
	/// </summary>
	private void ApplyGlassPaint(RaceCar car, VisualSettings settings, CustomizationFlags flag)
	{
		var paint = settings.GetPaint(flag);

		// default color
		var color = paint?.color ?? DEFAULT_GLASS_COLOR;
		HSBColor halColor = new HSBColor(color);

		var typeId = FlagToMaterialType(flag);
		var glassType = FlagToGlassType(flag);
		
		// 7 means 'new glass type' in the database 
		car.carModel.SetGlassPaint(halColor, CarPaintType.NewGlass, typeId, glassType);
	}

	/// <summary>
	/// Starts from a clone of the car's default smoke material parameters so that the database
	/// entry is not modified, then replaces its colour with the stored smoke colour, or white with
	/// a warning when none is stored.
	/// </summary>
	private void ApplySmokePaint(RaceCar car, VisualSettings settings) {
		MaterialParameters materialParameters = (m_model.GetById<DB.Meta.SmokeColorMeta>(car.metaInfo.defaultSmokeColorId)
			.materialParams.Clone() as MaterialParameters);
		if (materialParameters == null) {
			GameLog.Print(AlertLevel.Error, "CarVisualManager", "Could not load smoke color " + car.metaInfo.defaultSmokeColorId);
			return;
		}
		MaterialParameters materialParameters2 = materialParameters;
		materialParameters2.color = settings.GetPaint(CustomizationFlags.SmokeColor)?.color;
		if (!materialParameters.color.HasValue) {
			GameLog.Print(AlertLevel.Warning, "CarVisualManager", "Smoke color does not contain color");
			materialParameters.color = DEFAULT_SMOKE_COLOR;
		}
		// The callback runs for each smoke object; the helper it calls is empty.
		car.SetSmokeColor(materialParameters.color.Value, delegate (BaseWheelSmoke smoke) {
			AddMaterialHelperIfNeeded(smoke.gameObject, CustomizationType.SmokeColor);
		});
	}

	/// <summary>
	/// FrontLightsGlassColor maps to FrontLight, RearLightsGlassColor to RearLight, and anything
	/// else to Generic.
	/// </summary>
	private CarModel.GlassType FlagToGlassType(CustomizationFlags flag) {
		return flag != CustomizationFlags.FrontLightsGlassColor ? 
			flag == CustomizationFlags.RearLightsGlassColor ?
				CarModel.GlassType.RearLight : CarModel.GlassType.Generic : CarModel.GlassType.FrontLight;
	}

	/// <summary>
	/// Maps a single colour flag to the model slot it paints. RampColor has no slot here;
	/// ApplyBodyPaint handles it on its own, and any other unmapped flag is logged and returns a
	/// null id.
	/// </summary>
	private TypeID FlagToMaterialType(CustomizationFlags flag) {
		switch (flag) {
			case CustomizationFlags.ChassisColor:
				return ChassisId;
			case CustomizationFlags.RollCageColor:
				return CageId;
			case CustomizationFlags.FrontBumperColor:
				return BumperFrontId;
			case CustomizationFlags.RearBumperColor:
				return BumperRearId;
			case CustomizationFlags.SkirtsColor:
				return SkirtsId;
			case CustomizationFlags.DoorsColor:
				return DoorsId;
			case CustomizationFlags.RoofColor:
				return RoofId;
			case CustomizationFlags.SideMirrorsColor:
				return MirrorsId;
			case CustomizationFlags.HoodColor:
				return BonnetId;
			case CustomizationFlags.TrunkColor:
				return TrunkId;
			case CustomizationFlags.SpoilerColor:
				return SpoilerId;
			case CustomizationFlags.FendersColor:
				return ChassisId;
			case CustomizationFlags.FrontLightsColor:
				return LightsFrontId;
			case CustomizationFlags.RearLightsColor:
				return LightsRearId;
			case CustomizationFlags.SteeringWheelSpokesColor:
			case CustomizationFlags.SteeringWheelCoverColor:
				return SteeringWheelId;
			case CustomizationFlags.ShifterColor:
				return ShifterId;
			case CustomizationFlags.HandbrakeColor:
				return HandbrakeId;
			case CustomizationFlags.RightSeatBaseColor:
			case CustomizationFlags.RightSeatCushionColor:
				return SeatRightId;
			case CustomizationFlags.LeftSeatBaseColor:
			case CustomizationFlags.LeftSeatCushionColor:
				return SeatLeftId;
			case CustomizationFlags.FrontLightsGlassColor:
			case CustomizationFlags.RearLightsGlassColor:
				return GlassLightsId;
			case CustomizationFlags.WindowsColor:
				return GlassId;
			default:
				Debug.LogError($"[CarVisualManager] Unable to get material type for '{flag}'");
				return (string)null;
		}
	}

	/// <summary>
	/// Applies a car profile from the database. The description is rebuilt from the profile asset
	/// only when resetCarDesc is true. Advanced settings come from the given profile, or from prefs
	/// when none is given; an unknown id changes nothing.
	/// </summary>
	public void ApplyProfile(RaceCar car, int profileId, ProfilesInfo.Profile profile, bool resetCarDesc = true) {
		var meta = m_model.GetById<DB.Meta.PlayerCarProfile>(profileId);
		if (meta != null) {
			car.profileMetaInfo = meta;
			if (resetCarDesc) {
				car.InitDesc(meta.asset);
			}
			ProfilesInfo.Profile profileInfo = profile == null ? m_prefs.carSettings.GetProfileInfo(profileId) : profile;
			if (profileInfo != null) {
				car.ApplyAdvancedProfile(m_model, profileInfo, m_prefs.carSettings);
			}
		}
	}

	/// <summary>
	/// Reads a text asset under Resources/Profiles and unloads it after copying the text; returns
	/// an empty string when the asset is missing.
	/// </summary>
	public static string GetProfileData(string assetName) {
		string result = "";
		TextAsset textAsset = Resources.Load(ProfilesFolder + assetName, typeof(TextAsset)) as TextAsset;
		if (textAsset) {
			result = textAsset.text;
			Resources.UnloadAsset(textAsset);
		}
		return result;
	}

	/// <summary>
	/// Depth-first walk of the hierarchy: children are handled before their parent, and each node
	/// whose lowercase name has a job runs it.
	/// </summary>
	void ParseExternalParts(RaceCar car, GameObject go) {
		Action<RaceCar, GameObject> func;
		if (go == null)
			return;

		foreach (Transform child in go.transform) {
			ParseExternalParts(car, child.gameObject);
		}


		if (m_parseJob.TryGetValue(go.name.ToLower(), out func)) {
			func(car, go);
		}
	}

	/// <summary>
	/// Registers the jobs for external model nodes. Components are added while the object is
	/// inactive, so their Awake and OnEnable run only after the fields below are set, when the
	/// object is reactivated.
	/// </summary>
	void InitiateParseJobs() {
		// Steering wheel turns up to 270 degrees around the local forward axis.
		m_parseJob["steering_wheel_$assimpfbx$_rotation"] = (RaceCar car, GameObject g) => {
			g.SetActive(false);
			var part = g.AddComponent<CarInteriorRotatingPart>();
			part.part = CarInteriorRotatingPart.RotatingPart.DrivingWheel;
			part.maxAngle = 270f;
			part.axis = Vector3.forward;
			g.SetActive(true);
		};

		// The rpm and speed needles map 10000 and 300 to a 270 degree sweep.
		m_parseJob["rpm_$assimpfbx$_rotation"] = (RaceCar car, GameObject g) => {
			g.SetActive(false);
			var part = g.AddComponent<CarInteriorRotatingPart>();
			part.part = CarInteriorRotatingPart.RotatingPart.TahoArrow;
			part.maxAngle = 270f;
			part.maxValue = 10000f;
			part.axis = Vector3.forward;
			g.SetActive(true);
		};

		m_parseJob["speed_$assimpfbx$_rotation"] = (RaceCar car, GameObject g) => {
			g.SetActive(false);
			var part = g.AddComponent<CarInteriorRotatingPart>();
			part.part = CarInteriorRotatingPart.RotatingPart.SpeedArrow;
			part.maxAngle = 270f;
			part.maxValue = 300f;
			part.axis = Vector3.forward;
			g.SetActive(true);
		};

		// Every exhaust node feeds one CarPopExhaust under the car; it is created inactive on the
		// first node when the car has none, including inactive ones in the search.
		Action<RaceCar, GameObject> AddExhaustCallBack = (RaceCar car, GameObject g) => {
			Transform carTransform = car.transform;
			var pe = carTransform.GetComponentInChildren<CarPopExhaust>(true);
			if (pe == null) {
				var exhaustGo = new GameObject("Exhaust");
				exhaustGo.SetActive(false);
				exhaustGo.transform.SetParent(carTransform, false);
				pe = exhaustGo.AddComponent<CarPopExhaust>();
			}
		
			pe.PreAddExhaustPoint(g.transform);
		};

		m_parseJob["exhaust_$assimpfbx$_translation"] = AddExhaustCallBack;
		m_parseJob["exhaust1_$assimpfbx$_translation"] = AddExhaustCallBack;
		m_parseJob["exhaust2_$assimpfbx$_translation"] = AddExhaustCallBack;
		m_parseJob["exhaust3_$assimpfbx$_translation"] = AddExhaustCallBack;
		m_parseJob["exhaust4_$assimpfbx$_translation"] = AddExhaustCallBack;

		// Brake light nodes get a StopLightFx, added while inactive for the same reason as above.
		m_parseJob["brakelight"] = (RaceCar car, GameObject g) => {
			g.SetActive(false);
			g.AddComponent<StopLightFx>();
			g.SetActive(true);
		};

		// Registered with no action, so nodes with this name are matched and left unchanged.
		m_parseJob["dpos"] = (RaceCar car, GameObject g) => {
		};

		// Moves the first object tagged as the driver seat point to the node's position, 0.675
		// units lower, with the node's rotation; nothing happens if no object has the tag.
		m_parseJob["fpc"] = (RaceCar car, GameObject g) => {
			var seat = FindGOInChildWithTag(car.transform, "DriverAssPoint");
			if (seat) {
				seat.transform.position = g.transform.position - Vector3.up * 0.675f;
				seat.transform.rotation = g.transform.rotation;
			}
		};
	}

	/// <summary>
	/// Builds that many random layers, capped at the vinyl system's maximum layer count.
	/// </summary>
	public static List<VinylSystem.VinylLayer> GenerateVinylLayers(int numOfLayers )
	{
		//limit
		int max = VinylSystem.VinylSystemConfig.config.maxLayersCount;
		if (numOfLayers > max)
			numOfLayers = max;

		List<VinylSystem.VinylLayer> list = new List<VinylSystem.VinylLayer>(numOfLayers);
		
		for(int i =0; i< numOfLayers; i++)
		{
			list.Add(GenerateVinylLayer());
		}
		return list;
	}

	/// <summary>
	/// Builds one random layer from the loaded vinyl meta, with random placement, size, group mask,
	/// colours and material picks. It needs the meta list to hold at least one vinyl.
	/// </summary>
	public static VinylSystem.VinylLayer GenerateVinylLayer()
	{
		var layer = new VinylSystem.VinylLayer();
		DB.Meta.VinylMeta randomVinyl = Singleton<VinylMetaProvider>.instance.meta.vinyls[UnityEngine.Random.Range(0, Singleton<VinylMetaProvider>.instance.meta.vinyls.Count - 1)];
		layer.rawId = randomVinyl.id;
		// Position lies within a sphere of radius 0.5 around the origin; rotation angles and the
		// angle are whole degrees.
		layer.position = UnityEngine.Random.insideUnitSphere * 0.5f;
		layer.rotation = Quaternion.Euler(UnityEngine.Random.Range(15, 180), UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(15, 180));
		layer.angle = UnityEngine.Random.Range(0, 360);
		layer.scale = Vector2.one * UnityEngine.Random.Range(0.2f, 1.4f);
		// Integer Random.Range excludes its upper bound, so the group mask is 1, 2 or 3.
		layer.groupMask = UnityEngine.Random.Range(1, 4);
		layer.colors = randomVinyl.defaultColors.ToArray();
		layer.materialProps = randomVinyl.defaultMaterialProps.ToArray();
		for (int i = 0; i < layer.colors.Length; i++)
		{
			layer.colors[i] = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
		}
		for (int j = 0; j < layer.materialProps.Length; j++)
		{
			// Each material slot gets an index from 0 to Materials.Length - 1.
			layer.materialProps[j] = UnityEngine.Random.Range(0, VinylSystem.VinylSystemConfig.Materials.Length);
		}
		return layer;
	}

	/// <summary>
	/// Depth-first search that checks the parent before its children; returns the first tagged
	/// object found, or null.
	/// </summary>
	GameObject FindGOInChildWithTag(Transform parent, string tag)
	{
		if (parent.CompareTag(tag))
		{
			return parent.gameObject;
		}

		foreach (Transform child in parent)
		{
			GameObject go = FindGOInChildWithTag(child, tag);
			if (go != null)
				return go;
		}
		return null;
	}

	/// <summary>
	/// Loads a wheel prefab for an id, using defaultId when id is 0 and retrying with defaultId
	/// when the first load gives nothing. External parts load from file, built-in ones from
	/// Resources.
	/// </summary>
	GameObject GetWheelPrefabByID(int id, int defaultId) {
		CarPart partById = CarPartDatabase.GetPartById(id == 0 ? defaultId : id);
		GameObject result = (partById != null && partById.external) ? CarPartExternalLoader.LoadFromFile(partById.prefab) 
		                                                            : Resources.Load<GameObject>(partById.prefab);
		if (result == null) {
			partById = CarPartDatabase.GetPartById(defaultId);
			result = (partById != null && partById.external) ? CarPartExternalLoader.LoadFromFile(partById.prefab) 
			                                                 : Resources.Load<GameObject>(partById.prefab);
		}
		return result;
	}

	/// <summary>
	/// Applies parameters to every material on the renderer whose name contains namePart,
	/// collecting them into materials when a list is given. Returns true when at least one matched;
	/// an empty name or null renderer returns false.
	/// </summary>
	bool ApplyMatParamsByNamePart(string namePart, Renderer renderer, MaterialParameters parameters, 
	                              List<Material> materials = null) {
		if (string.IsNullOrEmpty(namePart) || renderer == null)
			return false;

		MaterialAccessor materialAccessor = renderer.gameObject.GetOrAddComponent<MaterialAccessor>();

		bool result = false;

		for (int j = 0, materialCount = materialAccessor.materialsCount; j < materialCount; j++) {
			Material material = materialAccessor.GetMaterial(j);
			// Substring match, e.g. " - Paint" matches a material named "Body - Paint".
			if (material.name.Contains(namePart)) {
				ApplyMaterialParameters(material, parameters);
				result = true;
				if (materials != null) {
					materials.Add(material);
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Sets texture, colour, typed shader values and keywords on one material.
	/// </summary>
	private void ApplyMaterialParameters(Material mat, MaterialParameters parameters) {
		if (mat == null) {
			GameLog.Print(AlertLevel.Error, "CarVisualManager", "Null material");
			return;
		}

		// Apply main texture:
		if (parameters.texture != null) {
			mat.mainTexture = parameters.texture;
			// With both a runtime texture and a path set, the method returns here, so colour,
			// shader values and keywords are not applied in that case.
			if (!string.IsNullOrEmpty(parameters.mainTexturePath)) {
				return;
			}
		} else if (!string.IsNullOrEmpty(parameters.mainTexturePath)) {
			var texture = Resources.Load(parameters.mainTexturePath, typeof(Texture)) as Texture;
			if (texture == null) {
				GameLog.Print(AlertLevel.Warning, "CarVisualManager", 
				              "Could not load texture from '" + parameters.mainTexturePath + "' while applying material parameters");
			} else {
				mat.mainTexture = texture;
			}
		}

		// Apply color:
		if (parameters.color != null) {
			// Colour is set only when present; a null colour leaves the material's colour as it
			// was.
			mat.color = parameters.color.Value;
		}

		// Apply shader parameters:
		if (parameters.shaderParams != null) {
			foreach (ShaderParameter param in parameters.shaderParams) {
				if (param is ShaderParameterInt) {
					mat.SetInt(param.name, ((ShaderParameterInt)param).value);
				} else if (param is ShaderParameterFloat) {
					mat.SetFloat(param.name, ((ShaderParameterFloat)param).value);
				} else if (param is ShaderParameterColor) {
					mat.SetColor(param.name, ((ShaderParameterColor)param).value);
				} else {
					GameLog.Print(AlertLevel.Error, "CarVisualManager", 
					              "Unsupported shader parameter type: " + param.GetType().Name);
				}
			}
		}

		// Apply shader keywords:
		if (parameters.shaderKeywords != null) {
			// Keywords are replaced as a whole, not merged, and the array is cloned so later edits
			// to the parameters do not reach the material.
			mat.shaderKeywords = (string[])parameters.shaderKeywords.Clone();
		}
	}

	private void AddMaterialHelperIfNeeded(GameObject toObj, CustomizationType type) {}

	/// <summary>
	/// Throws for any value outside the five categories.
	/// </summary>
	public static TransactionManager.UnlockType GetUnlockTypeFrom(CustomizationType type) {
		switch (type) {
			case CustomizationType.BodyColor:
				return TransactionManager.UnlockType.CarColor;
			case CustomizationType.RimColor:
				return TransactionManager.UnlockType.WheelRimColor;
			case CustomizationType.SpokesColor:
				return TransactionManager.UnlockType.WheelSpokeColor;
			case CustomizationType.SmokeColor:
				return TransactionManager.UnlockType.SmokeColor;
			case CustomizationType.GlassColor:
				return TransactionManager.UnlockType.GlassColor;
		}
		throw new Exception("Unsupported customization type: " + type);
	}

	/// <summary>
	/// Each category maps to one representative flag, e.g. RimColor to RearWheelRimsColor and
	/// SpokesColor to FrontWheelSpokesColor; an unknown value gives ChassisColor.
	/// </summary>
	public static CustomizationFlags CustomizationTypeToFlag(CustomizationType type) {
		switch (type) {
			case CustomizationType.BodyColor:
				return CustomizationFlags.ChassisColor;
			case CustomizationType.RimColor:
				return CustomizationFlags.RearWheelRimsColor;
			case CustomizationType.SpokesColor:
				return CustomizationFlags.FrontWheelSpokesColor;
			case CustomizationType.SmokeColor:
				return CustomizationFlags.SmokeColor;
			case CustomizationType.GlassColor:
				return CustomizationFlags.WindowsColor;
		}
		return CustomizationFlags.ChassisColor;
	}

	/// <summary>
	/// Non-external wings share the chassis slot; every other part keeps its declared type.
	/// </summary>
	private static string CrookedPartType(CarPart part) {
		if (!part.external && part.type.Equals("wing", StringComparison.OrdinalIgnoreCase)) {
			return "chassis";
		}
		return part.type;
	}

	/// <summary>
	/// Removes the type name and one following separator from the front, matched without regard to
	/// case; shifter paths are kept whole.
	/// </summary>
	private static string FixPartPath(string path, string type) {
		if (!type.Equals("shifter", StringComparison.OrdinalIgnoreCase) && path.StartsWith(type, StringComparison.OrdinalIgnoreCase)) {
			return path.Remove(0, type.Length + 1);
		}
		return path;
	}

	/// <summary>
	/// Example: "Prefabs/Rims/rim_05" becomes "rim_05"; other paths are returned unchanged.
	/// </summary>
	private static string FixRimPath(string path) {
		if (path.StartsWith("Prefabs/Rims/", StringComparison.OrdinalIgnoreCase)) {
			return path.Remove(0, "Prefabs/Rims/".Length);
		}
		return path;
	}

	/// <summary>
	/// Maps database paint ids 1 to 7 onto paint types; any other id, including 0, gives Default.
	/// </summary>
	private static CarPaintType ConvertToCarPaintType(int id) {
		switch (id) {
			case 1:
				return CarPaintType.Metalic;
			case 2:
				return CarPaintType.NewPearl;
			case 3:
				return CarPaintType.NewSuperMetalic;
			case 4:
				return CarPaintType.NewMatte;
			case 5:
				return CarPaintType.NewMetalic;
			case 6:
				return CarPaintType.Default;
			case 7:
				return CarPaintType.Chrome;
		}
		return CarPaintType.Default;
	}
}
