/*
 * Holds a car's engine swap settings. CarSwapData maps engine ids to EngineSwapData, each a list
 * of key/value controllers, and keeps which id is current. Default controllers come from the swaps
 * database: GetController turns each engine parameter that is present into a phase within its
 * min–max range. Copy and the swap constructor give the car its own controller list, so later
 * edits do not change the source.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace PrefsModels
{
	public class EngineSwapData
	{
		public const string KEY_TURBO_CHARGED = "turbo_charged";
		public const string KEY_TURBO_PRESSURE = "turbo_pressure";
		public const string KEY_REV_LIMITER = "rev_limiter";
		public const string KEY_MAX_TORQUE = "max_torque";
		public const string KEY_MAX_TORQUE_RPM = "max_torque_rpm";
		public const string KEY_FINAL_DRIVE = "final_drive";
		public const string KEY_GEAR_TEMPLATE = "gearbox";

		[JsonSerialize]
		public int id;

		[JsonSerialize]
		public List<SwapController> controllers;

		public class SwapController
		{
			[JsonSerialize]
			public string key;
			[JsonSerialize]
			public float value;

			public SwapController()
			{
			}

			public SwapController(string key, float value)
			{
				this.key = key;
				this.value = value;
			}
		}

		public EngineSwapData Copy()
		{
			EngineSwapData copy = new EngineSwapData();
			copy.id = this.id;
			// The copy always has a non-null list, empty when the source list was null.
			copy.controllers = new List<SwapController>(this.controllers?.Count ?? 0);
			if (this.controllers != null)
			{
				foreach (var controller in this.controllers)
				{
					copy.controllers.Add(new SwapController()
					{
						key = controller.key,
						value = controller.value,
					});
				}
			}
			return copy;
		}
	}

	public class CarSwapData
	{
		//Save current swap
		[JsonSerialize]
		public int currentId = 0;

		[JsonSerialize]
		//Save all swaps by engine id
		public Dictionary<int, EngineSwapData> savedEngines = new Dictionary<int, EngineSwapData>();

		public CarSwapData()
		{
		}

		public CarSwapData(int engineId)
		{
			currentId = engineId;
			// Id 0 gets data with a null controller list, unlike GetDefaultMeta(0), which gives an
			// empty list; an id missing from the database stores a null entry.
			var meta = engineId != 0 ? GetDefaultMeta(engineId) : new EngineSwapData() { id = engineId };
			//Add engine meta config by id
			savedEngines.Add(engineId, meta);
		}

		public CarSwapData(EngineSwapData swap)
		{
			currentId = swap.id;
			//Add engine meta config by id
			savedEngines.Add(swap.id, swap.Copy());
		}

		public static EngineSwapData GetDefaultMeta(int engineId)
		{
			// Id 0 returns early without loading the database.
			if (engineId == 0)
				return new EngineSwapData() { id = 0, controllers = new List<EngineSwapData.SwapController>() };

			var db = SwapsAsset.LoadAndInitDB();
			var engine = db.Find(engineId);
			if (engine == null)
				return null;

			var data = new EngineSwapData() {
				id = engineId,
				controllers = new List<EngineSwapData.SwapController>(6)
			};

			// Missing parameters are skipped, and the rest are added in the fixed order of the
			// calls below.
			void TryAddController(EngineParamInfo param)
			{
				if (param == null)
					return;
				var controller = GetController(param);
				data.controllers.Add(controller);
			}

			TryAddController(engine.turboCharged);
			TryAddController(engine.turboPressure);
			TryAddController(engine.revLimiter);
			TryAddController(engine.maxTorque);
			TryAddController(engine.maxTorqueRpm);
			return data;
		}

		public static EngineSwapData.SwapController GetController(EngineParamInfo param)
		{
			float mult = 1;
			float shift = 0;
			//Если с учетом сдвига, то записываем его значение
			//Иначе записываем значение без сдвига
			if (param is EngineParamShiftInfo shiftParam)
			{
				mult = shiftParam.multiplier;
				// The shift is negated and added to the raw value, e.g. shift 1 and value 1.5 are
				// evaluated at 0.5.
				shift = -shiftParam.shift;
			}

			var profile = new CarProfile.CarProfileChanger(
				param.min,
				param.max,
				param.value,
				0,
				mult,
				string.Empty,
				string.Empty,
				shift);

			// The controller stores this phase, not the raw parameter value.
			float phase = profile.EvaluatePhase(param.value + shift, false);

			return new EngineSwapData.SwapController()
			{
				key = param.name,
				value = phase,
			};
		}
	}
}
