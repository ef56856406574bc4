using DB.Meta;
using PelvaLix;
using UnityEngine;

namespace LocalCaching.Model
{
	// A setup of a car as the garage shows it: its record's data and its measured statistics (top speed,
	// acceleration, power, torque, weight), in km/h or mph.
	public class CarProfileProxy
	{
		public enum InternationalUnits
		{
			KmH,
			MpH,
		}

		private const float MPS_TO_KMH = 3.6f;
		private const float MPS_TO_MPH = 2.23693629f;

		public int id { get; }
		public int carId { get; }
		public string name { get; }
		public int cost { get; }
		public int requiredLevel { get; }
		public PlayerCarProfile.DynoInfo dyno { get; }

		// the drive icon: "rwd", "fwd", "awd"
		public string transmission { get; private set; } = string.Empty;

		public float topSpeedKmH { get; private set; }
		public float topSpeedMpH { get; private set; }
		// seconds from standstill to 100 km/h, and to 60 mph
		public float accelKmH { get; private set; }
		public float accelMpH { get; private set; }
		// hp at rpm, N*m at rpm, kg
		public int maxPower { get; private set; }
		public int maxPowerRPM { get; private set; }
		public int maxTorque { get; private set; }
		public int maxTorqueRPM { get; private set; }
		public int weight { get; private set; }

		public CarProfileProxy(PlayerCarProfile profile)
		{
			id = profile.id;
			carId = profile.carId;
			name = profile.name;
			cost = profile.cost;
			requiredLevel = profile.requiredLevel;
			dyno = profile.dynoInfo;
		}

		// measures the statistics on the car (which has the setup applied); the units say which speed and
		// acceleration figures are measured, the others are measured always
		public void RecalculateAll(Car car, InternationalUnits units)
		{
			if (car == null)
			{
				return;
			}

			car.CalcMaxPowerMaxTorque(out float power, out float powerRpm, out float torque, out float torqueRpm);
			maxPower = Mathf.RoundToInt(power);
			maxPowerRPM = Mathf.RoundToInt(powerRpm);
			maxTorque = Mathf.RoundToInt(torque);
			maxTorqueRPM = Mathf.RoundToInt(torqueRpm);

			CarDesc desc = null;
			car.GetCarDesc(ref desc);
			weight = Mathf.RoundToInt(desc.weight.mass);
			transmission = desc.gearType == GearType.FRONT ? "fwd" : desc.gearType == GearType.FULL ? "awd" : "rwd";

			float topSpeed = car.CalcTopSpeed();
			if (units == InternationalUnits.KmH)
			{
				topSpeedKmH = topSpeed * MPS_TO_KMH;
				accelKmH = car.CalcAccelTime(0f, 100f / MPS_TO_KMH);
			}
			else
			{
				topSpeedMpH = topSpeed * MPS_TO_MPH;
				accelMpH = car.CalcAccelTime(0f, 60f / MPS_TO_MPH);
			}
		}
	}
}
