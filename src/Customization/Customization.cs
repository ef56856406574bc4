/*
 * Describes car customization parts read from XML nodes and turns their data into changes on a
 * car. CarPart holds a part's identity, price and the slot and part id lists, plus optional lists
 * of CarPartCommand and CarPartColorOverride built by the two static Parse methods. Commands are
 * later applied one at a time to a BaseCar.Desc and a CarVisualManager.VisualSettings, editing
 * numeric fields or starting an async texture load. Color overrides become CarPaintHolder values
 * only after Apply is called on each one.
 */
namespace Customization
{
	using System;
	using System.Collections.Generic;

	using SimpleXML;

	using UnityEngine;
	using UnityEngine.ResourceManagement.AsyncOperations;


	[Serializable]
	public class CarPart : IEquatable<CarPart>
	{
		/// <summary>
		/// Sole key for equality and hashing: two CarPart instances with the same id compare equal
		/// and collapse into one entry in hash sets or dictionary keys, whatever their other fields
		/// hold.
		/// </summary>
		public int id;

		public string vendor;

		public string description;

		public int nativeid;

		public ulong packetid;

		public bool vinylsNotSupport;

		/// <summary>
		/// Read and then overwritten by ApplyPrice; -1 marks a part that has no computed price.
		/// </summary>
		public int price;

		public string prefab;

		public bool external;

		public GameOverlay.DLCCode DLCCode;

		public string type;

		public string group;

		/// <summary>
		/// Looked up as a DB.Meta.PlayerCar id in ApplyPrice to scale price.
		/// </summary>
		public int carId;

		/// <summary>
		/// CarPartCommand.Parse returns null, not an empty list, when a node has no commands, so a
		/// list taken from it may be null.
		/// </summary>
		public List<CarPartCommand> cmds;

		public List<CarPartColorOverride> colorOverrides;

		public int overrideEmptyBonnetId = -1;

		public List<SubPart> submodels = new List<SubPart>();

		public List<SlotPart> enable = new List<SlotPart>();

		public List<int> disable = new List<int>();

		public List<int> force = new List<int>();

		public List<int> include = new List<int>();

		public List<int> exclude = new List<int>();

		public List<int> take = new List<int>();

		[Serializable]
		public class SubPart
		{
			public string prefab;

			public string type;
		}

		[Serializable]
		public class SlotPart
		{
			public int slotId;

			public int partId;

			public SlotPart(int slotId, int carPartId)
			{
				this.slotId = slotId;
				this.partId = carPartId;
			}
		}

		public override string ToString()
		{
			return string.Format("Part: {0}({1}) type:'{2}' vendor:'{3}' prefab:'{4}' desc:'{5}'", nativeid, id, type, vendor, prefab, description);
		}

		/// <summary>
		/// Rescales price as a percentage of the owning car's cost: price 50 with playerCar.cost
		/// 120 gives round(50 * 120 / 100) = 60. Wheels, and parts whose carId has no PlayerCar,
		/// get -1 instead. The result replaces price, so a second call scales it again (60 becomes
		/// 72).
		/// </summary>
		public void ApplyPrice(DB.BaseModel baseModel)
		{
			if (type == "wheel")
			{
				price = -1;
				return;
			}

			DB.Meta.PlayerCar playerCar = baseModel.GetById<DB.Meta.PlayerCar>(carId);
			if (playerCar == null)
			{
				price = -1;
				return;
			}

			price = Mathf.RoundToInt(price * playerCar.cost / 100f);
		}

		/// <summary>
		/// Compares only id, which matches GetHashCode.
		/// </summary>
		public bool Equals(CarPart other)
		{
			return id == other.id;
		}

		public override bool Equals(object ob)
		{
			CarPart other = ob as CarPart;
			// The as cast yields null for null or for non-CarPart objects, so those are unequal.
			return other != null && Equals(other);
		}

		public override int GetHashCode()
		{
			return id.GetHashCode();
		}
	}

	/// <summary>
	/// Paint override for one car region; Parse builds these and Apply turns each into a
	/// CarPaintHolder kept in cachedPaint.
	/// </summary>
	[Serializable]
	public class CarPartColorOverride
	{
		public enum Target
		{
			Unknown,
			Chassis,
			Ramp,
			RollCage,
			FrontBumper,
			RearBumper,
			Skirts,
			Doors,
			Roof,
			Mirrors,
			Hood,
			Trunk,
			Spoiler,
			Fenders,
			FrontLights,
			RearLights
		}

		public Target target;
		public int material;

		public Color color;
		public Color specularColor;
		public Color duoColor;

		/// <summary>
		/// Not serialized, so it is null after deserialization until Apply runs again.
		/// </summary>
		[NonSerialized] public CarVisualManager.CarPaintHolder cachedPaint;

		private CarPartColorOverride(Target target, int material, Color color, Color specularColor, Color duoColor)
		{
			this.target = target;
			this.material = material;
			this.color = color;
			this.specularColor = specularColor;
			this.duoColor = duoColor;
		}

		public void Apply()
		{
			cachedPaint = new CarVisualManager.CarPaintHolder(TargetToFlag(target), material, color, specularColor, duoColor);
		}

		/// <summary>
		/// Reads each child named overridecolor (any case) and treats each of its children as a
		/// region whose node name must match a Target name, ignoring case;
		/// &lt;overridecolor&gt;&lt;hood color="…"/&gt;&lt;/overridecolor&gt; yields one Hood
		/// override. Unparsable names are logged and skipped. Returns an empty list, not null, when
		/// nothing matches.
		/// </summary>
		public static List<CarPartColorOverride> Parse(XMLDoc node)
		{
			List<CarPartColorOverride> list = new List<CarPartColorOverride>();

			foreach (XMLDoc xmlDoc in node.childs)
			{
				if (!string.Equals(xmlDoc.nodeName, "overridecolor", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}

				foreach (XMLDoc xmlDoc2 in xmlDoc.childs)
				{
					if (!Enum.TryParse<Target>(xmlDoc2.nodeName, true, out Target target))
					{
						Debug.LogWarning("Unable to parse target from '" + xmlDoc2.nodeName + "'");
						continue;
					}

					// flag records whether any recognised attribute was given, and a region with
					// none adds no override. A bad material value restores the default 1 without
					// setting flag, while a color attribute sets flag even when its value fails to
					// parse and the color stays white.
					bool flag = false;
					int material = 1;
					Color color = Color.white;
					Color specularColor = Color.white;
					Color duoColor = Color.white;

					foreach (KeyValuePair<string, string> keyValuePair in xmlDoc2.attributes)
					{
						// Keys are compared case-sensitively, so only lowercase attribute names
						// are recognised.
						switch (keyValuePair.Key)
						{
							case "material":
								{
									if (!int.TryParse(keyValuePair.Value, out material))
									{
										material = 1;
									}
									else
									{
										flag = true;
									}
								}
								break;
							case "color":
								{
									ParseColor(keyValuePair.Value, out color);
									flag = true;
								}
								break;
							case "specularcolor":
								{
									ParseColor(keyValuePair.Value, out specularColor);
									flag = true;
								}
								break;
							case "duocolor":
								{
									ParseColor(keyValuePair.Value, out duoColor);
									flag = true;
								}
								break;
						}
					}

					if (flag)
					{
						list.Add(new CarPartColorOverride(target, material, color, specularColor, duoColor));
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Falls back to white when XmlTools.ParseColor returns null; the bool result reports
		/// whether parsing succeeded.
		/// </summary>
		private static bool ParseColor(string src, out Color color)
		{
			Color32? color2 = DB.XML.XmlTools.ParseColor(src);
			if (color2 == null)
			{
				color = Color.white;
				return false;
			}
			color = color2.Value;
			return true;
		}

		/// <summary>
		/// Unknown, and any value not listed, maps to CustomizationFlags.None.
		/// </summary>
		public static CarVisualManager.CustomizationFlags TargetToFlag(Target target)
		{
			switch (target)
			{
				case Target.Chassis: return CarVisualManager.CustomizationFlags.ChassisColor;
				case Target.Ramp: return CarVisualManager.CustomizationFlags.RampColor;
				case Target.RollCage: return CarVisualManager.CustomizationFlags.RollCageColor;
				case Target.FrontBumper: return CarVisualManager.CustomizationFlags.FrontBumperColor;
				case Target.RearBumper: return CarVisualManager.CustomizationFlags.RearBumperColor;
				case Target.Skirts: return CarVisualManager.CustomizationFlags.SkirtsColor;
				case Target.Doors: return CarVisualManager.CustomizationFlags.DoorsColor;
				case Target.Roof: return CarVisualManager.CustomizationFlags.RoofColor;
				case Target.Mirrors: return CarVisualManager.CustomizationFlags.SideMirrorsColor;
				case Target.Hood: return CarVisualManager.CustomizationFlags.HoodColor;
				case Target.Trunk: return CarVisualManager.CustomizationFlags.TrunkColor;
				case Target.Spoiler: return CarVisualManager.CustomizationFlags.SpoilerColor;
				case Target.Fenders: return CarVisualManager.CustomizationFlags.FendersColor;
				case Target.FrontLights: return CarVisualManager.CustomizationFlags.FrontLightsColor;
				case Target.RearLights: return CarVisualManager.CustomizationFlags.RearLightsColor;
				default: return CarVisualManager.CustomizationFlags.None;
			}
		}
	}

	/// <summary>
	/// One edit to a car setting, named by target and combined with the current value according to
	/// type (Set, Add or Mul).
	/// </summary>
	[Serializable]
	public class CarPartCommand
	{
		public enum CarPartCommandTarget
		{
			Unknown,
			baseY,
			frontBaseWidth,
			frontBaseZ,
			rearBaseWidth,
			rearBaseZ,
			frontWheel,
			rearWheel,
			texture,
			lockChangeWheels
		}

		public enum CarPartCommandType
		{
			Set,
			Add,
			Mul
		}

		public float valueF;

		public string valueS;

		public CarPartCommandType type;

		public CarPartCommandTarget target;

		/// <summary>
		/// Keeps the raw text in valueS for texture paths and bool targets, and also parses it as
		/// an invariant-culture float into valueF for numeric targets.
		/// </summary>
		public CarPartCommand(CarPartCommandType type, CarPartCommandTarget target, string value)
		{
			this.type = type;
			this.target = target;
			valueS = value;
			GeneralExtensions.TryParseInvariant(value, out valueF);
		}

		/// <summary>
		/// Dispatches on target to the Calculate overload that matches the field's type, or starts
		/// a texture load. Several commands on one target combine in the order they are applied:
		/// Set 2 then Add 0.5 gives 2.5, while Add 0.5 then Set 2 gives 2.
		/// </summary>
		public void Apply(RaceCar car, CarVisualManager.VisualSettings settings, BaseCar.Desc desc)
		{
			switch (target)
			{
				case CarPartCommandTarget.baseY: Calculate(ref desc.baseY); break;
				case CarPartCommandTarget.frontBaseWidth: Calculate(ref desc.frontBaseWidth); break;
				case CarPartCommandTarget.frontBaseZ: Calculate(ref desc.frontBaseZ); break;
				case CarPartCommandTarget.rearBaseWidth: Calculate(ref desc.rearBaseWidth); break;
				case CarPartCommandTarget.rearBaseZ: Calculate(ref desc.rearBaseZ); break;
				case CarPartCommandTarget.frontWheel: Calculate(ref settings.kitFrontWheels); break;
				case CarPartCommandTarget.rearWheel: Calculate(ref settings.kitRearWheels); break;
				case CarPartCommandTarget.lockChangeWheels: Calculate(ref settings.lockChangeWheels); break;
				case CarPartCommandTarget.texture:
					{
						// The path is lowercased before loading. The callback checks car and
						// carModel again because the load finishes later, when the car may be
						// gone.
						AsyncOperationHandle<Texture> handle = ResourcesWrapper.LoadAsync<Texture>(valueS.ToLower(), (Texture texture) =>
						{
							if (car != null && car.carModel != null)
							{
								car.carModel.OverrideVinylWrapTexture(texture);
							}
						});

						// Releases the loaded asset when the car model is disposed, which ties the
						// texture's lifetime to that model.
						car.carModel.onDispose += () =>
						{
							ResourcesWrapper.UnloadAsset(handle);
						};

						break;
					}
			}
		}

		/// <summary>
		/// Only the exact text "1" gives true; type is not consulted, and any other value,
		/// including "true", gives false.
		/// </summary>
		private void Calculate(ref bool target)
		{
			target = (valueS == "1");
		}

		private void Calculate(ref float target)
		{
			switch (type)
			{
				case CarPartCommandType.Add: target += valueF; break;
				case CarPartCommandType.Mul: target *= valueF; break;
				case CarPartCommandType.Set: target = valueF; break;
			}
		}

		/// <summary>
		/// valueF is rounded first, so Mul with 1.4 multiplies by 1 and Add with 2.6 adds 3.
		/// </summary>
		private void Calculate(ref int target)
		{
			switch (type)
			{
				case CarPartCommandType.Add: target += Mathf.RoundToInt(valueF); break;
				case CarPartCommandType.Mul: target *= Mathf.RoundToInt(valueF); break;
				case CarPartCommandType.Set: target = Mathf.RoundToInt(valueF); break;
			}
		}

		/// <summary>
		/// Each child named set, add or mul (exact lowercase) supplies the type, and each of its
		/// attributes with a known name becomes one command: &lt;add basey="0.1"
		/// frontwheel="1"/&gt; gives two Add commands. Unknown nodes and attributes are skipped.
		/// Returns null when no command is found.
		/// </summary>
		public static List<CarPartCommand> Parse(XMLDoc node)
		{
			List<CarPartCommand> list = null;

			foreach (XMLDoc xmlDoc in node.childs)
			{
				CarPartCommandType type;
				switch (xmlDoc.nodeName)
				{
					case "set": type = CarPartCommandType.Set; break;
					case "add": type = CarPartCommandType.Add; break;
					case "mul": type = CarPartCommandType.Mul; break;
					default: continue;
				}

				foreach (KeyValuePair<string, string> keyValuePair in xmlDoc.attributes)
				{
					CarPartCommandTarget target = ParseAtr(keyValuePair.Key);
					if (target == CarPartCommandTarget.Unknown)
					{
						continue;
					}

					if (list == null)
					{
						list = new List<CarPartCommand>();
					}

					list.Add(new CarPartCommand(type, target, keyValuePair.Value));
				}
			}

			return list;
		}

		/// <summary>
		/// Exact, case-sensitive match on lowercase names; anything else returns Unknown, which
		/// Parse skips.
		/// </summary>
		private static CarPartCommandTarget ParseAtr(string src)
		{
			switch (src)
			{
				case "basey": return CarPartCommandTarget.baseY;
				case "frontbasewidth": return CarPartCommandTarget.frontBaseWidth;
				case "frontbasez": return CarPartCommandTarget.frontBaseZ;
				case "rearbasewidth": return CarPartCommandTarget.rearBaseWidth;
				case "rearbasez": return CarPartCommandTarget.rearBaseZ;
				case "frontwheel": return CarPartCommandTarget.frontWheel;
				case "rearwheel": return CarPartCommandTarget.rearWheel;
				case "texture": return CarPartCommandTarget.texture;
				case "lockchangewheels": return CarPartCommandTarget.lockChangeWheels;
			}

			return CarPartCommandTarget.Unknown;
		}
	}
}
