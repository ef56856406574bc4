using System.Collections.Generic;
using DB;
using DB.Meta;
using DB.Meta.CarProfile;
using DI;
using PelvaLix;
using PrefsModels;
using UnityEngine;

namespace CarProfile
{
	// Applies a setup with the player's tuning to a car: every dyno controller of the setup sets its parameters
	// (from the player's slider phase, or the default one) on the car's description, then the engine swap's
	// parameters, and the car takes the description.
	public static class CarAdvancedProfilesExtensions
	{
		// resetDesc: start from the setup's description file instead of the car's present description;
		// keepState: the car keeps its motion and engine state (live changes on the dyno stand)
		public static void ApplyAdvancedProfile(this RaceCar car, BaseModel model, ProfilesInfo.Profile profile, CarSettingsModel carSettings,
			bool resetDesc = false, bool keepState = false, EngineSwapData swapOverride = null)
		{
			if (car == null || model == null || profile == null)
			{
				return;
			}
			PlayerCarProfile meta = model.GetById<PlayerCarProfile>(profile.id) ?? car.profileMetaInfo;
			if (meta == null)
			{
				return;
			}

			BaseCar.Desc desc = resetDesc ? car.ParseDesc(CarVisualManager.GetProfileData(meta.asset)) ?? car.GetDesc() : car.GetDesc();
			ApplyControllers(desc, meta.dynoInfo, profile, car, carSettings);

			if (car.swap.Attached && carSettings != null && carSettings.SwapAvailableForCar(car.carId))
			{
				car.swap.SetupEngineParams(desc, meta, false, swapOverride);
			}
			car.SetDesc(desc, keepState);
		}

		// the phase of the controller's sliders: the player's, or the default one
		public static float GetPhase(this CarProfileController controller, ProfilesInfo.Profile profile)
		{
			if (profile != null && profile.controllers.TryGetValue(controller.name, out float phase))
			{
				return phase;
			}
			CarProfileChanger changer = controller.changers[0];
			return changer.EvaluatePhase(changer.defaultValue, controller.isPercent);
		}

		public static void ApplyControllers(BaseCar.Desc desc, PlayerCarProfile.DynoInfo dynoInfo, ProfilesInfo.Profile profile, RaceCar car, CarSettingsModel carSettings)
		{
			if (dynoInfo == null)
			{
				return;
			}
			foreach (CarProfileController controller in dynoInfo.controllers)
			{
				if (controller == null || !controller.enabled || controller.changers == null || controller.changers.Count == 0)
				{
					continue;
				}
				float phase = controller.GetPhase(profile);
				foreach (CarProfileChanger changer in controller.changers)
				{
					if (changer == null || changer.values.Count == 0)
					{
						continue;
					}
					float value = changer.EvaluateOriginalValue(phase, controller.isPercent);
					CarProfileParameterType type = changer.parameter.type;
					SetParameter(desc, type, value);

					if ((type == CarProfileParameterType.FrontTireType || type == CarProfileParameterType.RearTireType)
						&& car != null && car.metaInfo != null && !car.isNetworkCar && car.gameObject.activeInHierarchy
						&& carSettings != null && profile != null && carSettings.GetProfileIdForCar(car.carId) == profile.id)
					{
						// the tyres of the player's car look as grippy as the setup makes them
						var factory = DependencyInjector.Resolve<PlayerCarFactory>();
						factory?.visualManager.SetFrictionParams(car,
							type == CarProfileParameterType.FrontTireType ? CarWheelID.FRONT : CarWheelID.REAR,
							value, changer.values[0], changer.values[changer.values.Count - 1]);
					}
				}
			}
		}

		// sets one parameter on the description
		public static void SetParameter(BaseCar.Desc desc, CarProfileParameterType type, float value)
		{
			CarDesc car = desc.pelvaLixDesc;
			switch (type)
			{
				case CarProfileParameterType.SteerLock: car.maxSteerAngle = value; break;
				case CarProfileParameterType.FrontCamber: desc.frontCamber = value; break;
				case CarProfileParameterType.RearCamber: desc.rearCamber = value; break;
				case CarProfileParameterType.FrontToe: desc.frontToe = value; break;
				case CarProfileParameterType.RearToe: desc.rearToe = value; break;
				case CarProfileParameterType.FrontCaster: desc.frontCaster = value; break;
				case CarProfileParameterType.FrontAckerman: desc.frontAckerman = value; break;

				case CarProfileParameterType.FrontTyrePressure: car.frontTyre.pressure = value; break;
				case CarProfileParameterType.RearTyrePressure: car.rearTyre.pressure = value; break;
				case CarProfileParameterType.FrontTireType: car.frontTyre.frictionMultiplier = value; break;
				case CarProfileParameterType.RearTireType: car.rearTyre.frictionMultiplier = value; break;
				case CarProfileParameterType.FrontTyreWidth: car.frontTyre.width = value; break;
				case CarProfileParameterType.RearTyreWidth: car.rearTyre.width = value; break;
				case CarProfileParameterType.FrontTyreProfile: car.frontTyre.profile = value; break;
				case CarProfileParameterType.RearTyreProfile: car.rearTyre.profile = value; break;
				case CarProfileParameterType.FrontDiscDiam: car.frontTyre.discDiam = value; break;
				case CarProfileParameterType.RearDiscDiam: car.rearTyre.discDiam = value; break;

				case CarProfileParameterType.MaxTorque: car.engine.maxTorque = value; break;
				case CarProfileParameterType.MaxTorqueRPM: car.engine.maxTorqueRPM = value; break;
				case CarProfileParameterType.RevLimiter: car.engine.revLimiter = value; break;
				case CarProfileParameterType.TurboCharged: car.engine.turboCharged = value > 0.5f; break;
				case CarProfileParameterType.TurboPressure: car.engine.turboPressure = value; break;
				case CarProfileParameterType.IdleRPMTarget: car.engine.idleRPM = value; break;

				case CarProfileParameterType.FinalDrive: car.gearBox.finalDrive = value; break;
				case CarProfileParameterType.Gear1: SetGear(car, 0, value); break;
				case CarProfileParameterType.Gear2: SetGear(car, 1, value); break;
				case CarProfileParameterType.Gear3: SetGear(car, 2, value); break;
				case CarProfileParameterType.Gear4: SetGear(car, 3, value); break;
				case CarProfileParameterType.Gear5: SetGear(car, 4, value); break;
				case CarProfileParameterType.Gear6: SetGear(car, 5, value); break;
				case CarProfileParameterType.ClutchMaxTorque: car.gearBox.clutchMaxTorque = value; break;
				case CarProfileParameterType.DiffType: car.diff.type = (DiffType)Mathf.RoundToInt(value); break;
				case CarProfileParameterType.DiffLockCoef: car.diff.viscoCoef = value; break;

				case CarProfileParameterType.BrakeBalance: car.brakes.frontBalance = value; break;
				case CarProfileParameterType.BrakeForce: car.brakes.maxDeceleration = value; break;
				case CarProfileParameterType.HandbrakeForce: car.brakes.handbrakeDeceleration = value; break;

				// the engine's torque curve points and the Salisbury differential's settings: the PelvaLix
				// description has no place for them
			}
		}

		private static void SetGear(CarDesc car, int index, float ratio)
		{
			if (car.gearBox.gears != null && index < car.gearBox.gears.Length)
			{
				car.gearBox.gears[index] = ratio;
			}
		}
	}
}
