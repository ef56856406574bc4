// Stand-in for the PelvaLix car physics engine (PelvaLix): the simulator that the cars step through (it raises the
// pre-simulation event once per fixed step, before the first car moves) and the tunable input-assist parameters.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelvaLix
{
    // tunable float parameters of the input assists
    public enum ParamFloat
    {
        WheelDrift,
        MetariaWheelsControlFactor,
        MetariaSteerFilter,
        MetariaSteerSpeed,
        AccelCurveSpeedLimit,
        tireLimitAssist,
        zeroTransitionTime,
        afterZeroSteerApproach,
        limitAssistPXY,
        limitAssistPXZ,
        thrust,
        autoCenterParW,
        kAssistDegreeEnhance,
        kDesiredAngularVelocity,
        kAssistTurningAngleAddition
    }

    // tunable integer parameters of the input assists
    public enum ParamInt
    {
        MetariaSteerFilterMode,
        UISteerTapZone,
        TargetSpeedMode,
        steerSmoothing,
        useElasticity,
        iGearAutoThrust,
        kAlgorithmType,
        kAssistBuildMethod
    }

    // a lazily made single instance of a plain class
    public class Singletone<T> where T : class, new()
    {
        static T s_instance;

        public static T instance => s_instance ?? (s_instance = new T());
    }

    public class Simulator
    {
        struct FloatRange
        {
            public float defaultValue, min, max;

            public FloatRange(float defaultValue, float min, float max)
            {
                this.defaultValue = defaultValue;
                this.min = min;
                this.max = max;
            }
        }

        struct IntRange
        {
            public int defaultValue, min, max;

            public IntRange(int defaultValue, int min, int max)
            {
                this.defaultValue = defaultValue;
                this.min = min;
                this.max = max;
            }
        }

        static readonly Dictionary<ParamFloat, FloatRange> s_floatRanges = new Dictionary<ParamFloat, FloatRange>
        {
            { ParamFloat.WheelDrift, new FloatRange(0f, 0f, 10f) },
            { ParamFloat.MetariaWheelsControlFactor, new FloatRange(1f, 0f, 10f) },
            { ParamFloat.MetariaSteerFilter, new FloatRange(0.5f, 0f, 1f) },
            { ParamFloat.MetariaSteerSpeed, new FloatRange(1f, 0f, 10f) },
            { ParamFloat.AccelCurveSpeedLimit, new FloatRange(0f, 0f, 1000f) },
            { ParamFloat.tireLimitAssist, new FloatRange(0.5f, 0f, 10f) },
            { ParamFloat.zeroTransitionTime, new FloatRange(0.2f, 0f, 10f) },
            { ParamFloat.afterZeroSteerApproach, new FloatRange(0.5f, 0f, 10f) },
            { ParamFloat.limitAssistPXY, new FloatRange(1f, 0f, 10f) },
            { ParamFloat.limitAssistPXZ, new FloatRange(1f, 0f, 10f) },
            { ParamFloat.thrust, new FloatRange(1f, 0f, 1f) },
            { ParamFloat.autoCenterParW, new FloatRange(1f, 0f, 10f) },
            { ParamFloat.kAssistDegreeEnhance, new FloatRange(1f, 0f, 10f) },
            { ParamFloat.kDesiredAngularVelocity, new FloatRange(1f, 0f, 10f) },
            { ParamFloat.kAssistTurningAngleAddition, new FloatRange(5f, 0f, 45f) }
        };

        static readonly Dictionary<ParamInt, IntRange> s_intRanges = new Dictionary<ParamInt, IntRange>
        {
            { ParamInt.MetariaSteerFilterMode, new IntRange(0, 0, 2) },
            { ParamInt.UISteerTapZone, new IntRange(0, 0, 100) },
            { ParamInt.TargetSpeedMode, new IntRange(0, 0, 1000) },
            { ParamInt.steerSmoothing, new IntRange(1, 0, 10) },
            { ParamInt.useElasticity, new IntRange(0, 0, 1) },
            { ParamInt.iGearAutoThrust, new IntRange(0, 0, 1) },
            { ParamInt.kAlgorithmType, new IntRange(2, 0, 2) },
            { ParamInt.kAssistBuildMethod, new IntRange(0, 0, 1) }
        };

        static readonly Dictionary<ParamFloat, float> s_floatValues = new Dictionary<ParamFloat, float>();
        static readonly Dictionary<ParamInt, int> s_intValues = new Dictionary<ParamInt, int>();

        int m_lastFrame = -1;
        float m_lastFixedTime = -1f;

        // raised once per fixed step before the cars are simulated
        public event Action OnPreSimulationEvent;

        public static void SetParamFloat(ParamFloat param, float value)
        {
            s_floatValues[param] = s_floatRanges.TryGetValue(param, out FloatRange range) ? Mathf.Clamp(value, range.min, range.max) : value;
        }

        public static float GetParamFloat(ParamFloat param)
        {
            if (s_floatValues.TryGetValue(param, out float value))
                return value;
            return s_floatRanges.TryGetValue(param, out FloatRange range) ? range.defaultValue : 0f;
        }

        public static void SetParamInt(ParamInt param, int value)
        {
            s_intValues[param] = s_intRanges.TryGetValue(param, out IntRange range) ? Mathf.Clamp(value, range.min, range.max) : value;
        }

        public static int GetParamInt(ParamInt param)
        {
            if (s_intValues.TryGetValue(param, out int value))
                return value;
            return s_intRanges.TryGetValue(param, out IntRange range) ? range.defaultValue : 0;
        }

        // a car calls this at the start of its fixed step; the first car of the step raises the event
        internal void BeginCarStep()
        {
            if (m_lastFrame == Time.frameCount && m_lastFixedTime == Time.fixedTime)
                return;
            m_lastFrame = Time.frameCount;
            m_lastFixedTime = Time.fixedTime;
            OnPreSimulationEvent?.Invoke();
        }
    }
}
