// Stand-in for the PelvaLix car physics engine (PelvaLix): the description of a car (body, engine, gearbox,
// differential, brakes, tyres) that a Car runs with. A Car keeps its own copy: GetCarDesc/SetCarDesc copy it.
using System;
using UnityEngine;

namespace PelvaLix
{
    [Serializable]
    public class CarDesc
    {
        [Serializable]
        public class Weight
        {
            // kg
            public float mass = 1300f;
            // the body in the car's local space
            public Bounds bounds = new Bounds(new Vector3(0f, 0.65f, 0f), new Vector3(1.8f, 1.3f, 4.4f));

            public Weight Clone()
            {
                return (Weight)MemberwiseClone();
            }
        }

        [Serializable]
        public class Engine
        {
            // N*m, and the rpm where the engine gives it
            public float maxTorque = 400f;
            public float maxTorqueRPM = 4500f;
            public float idleRPM = 900f;
            // below this the engine stalls
            public float cutRPM = 500f;
            // the limiter cuts the fuel at this rpm and lets the revs fall by the step
            public float revLimiter = 7500f;
            public float revLimiterStep = 300f;
            // how slowly the revs follow the throttle (1 = normal)
            public float inertiaRatio = 1f;
            // engine braking, as a part of the max torque
            public float brakeTorqueRatio = 0.1f;
            public bool turboCharged = false;
            // bar of boost at full load
            public float turboPressure = 0f;

            public Engine Clone()
            {
                return (Engine)MemberwiseClone();
            }
        }

        [Serializable]
        public class GearBox
        {
            // forward gears, first gear first
            public float[] gears = { 3.6f, 2.2f, 1.5f, 1.15f, 0.92f, 0.78f };
            public float reverse = 3.4f;
            public float finalDrive = 3.9f;
            // N*m that the clutch passes before it slips
            public float clutchMaxTorque = 800f;

            public GearBox Clone()
            {
                var copy = (GearBox)MemberwiseClone();
                copy.gears = gears == null ? new float[0] : (float[])gears.Clone();
                return copy;
            }
        }

        [Serializable]
        public class Differential
        {
            public DiffType type = DiffType.Viscous;
            public float viscoCoef = 10f;

            public Differential Clone()
            {
                return (Differential)MemberwiseClone();
            }
        }

        [Serializable]
        public class Brakes
        {
            // % of the brake force that the front wheels take
            public float frontBalance = 60f;
            // deceleration (m/s^2) at full brake
            public float maxDeceleration = 9f;
            // deceleration (m/s^2) at full handbrake
            public float handbrakeDeceleration = 4f;

            public Brakes Clone()
            {
                return (Brakes)MemberwiseClone();
            }
        }

        [Serializable]
        public class Tyre
        {
            // Pa
            public float pressure = 220000f;
            public float frictionMultiplier = 1f;
            // mm
            public float width = 245f;
            // sidewall height as % of the width
            public float profile = 40f;
            // rim diameter, inches
            public float discDiam = 18f;

            // m
            public float radius => discDiam * 0.0254f * 0.5f + width * 0.001f * profile * 0.01f;

            public Tyre Clone()
            {
                return (Tyre)MemberwiseClone();
            }
        }

        public GearType gearType = GearType.RWD;
        // degrees of the front wheels at full lock
        public float maxSteerAngle = 35f;
        public Weight weight = new Weight();
        public Engine engine = new Engine();
        public GearBox gearBox = new GearBox();
        public Differential diff = new Differential();
        public Brakes brakes = new Brakes();
        public Tyre frontTyre = new Tyre();
        public Tyre rearTyre = new Tyre();

        // a deep copy
        public CarDesc Clone()
        {
            var copy = new CarDesc();
            copy.CopyFrom(this);
            return copy;
        }

        public void CopyFrom(CarDesc other)
        {
            gearType = other.gearType;
            maxSteerAngle = other.maxSteerAngle;
            weight = (other.weight ?? new Weight()).Clone();
            engine = (other.engine ?? new Engine()).Clone();
            gearBox = (other.gearBox ?? new GearBox()).Clone();
            diff = (other.diff ?? new Differential()).Clone();
            brakes = (other.brakes ?? new Brakes()).Clone();
            frontTyre = (other.frontTyre ?? new Tyre()).Clone();
            rearTyre = (other.rearTyre ?? new Tyre()).Clone();
        }
    }
}
