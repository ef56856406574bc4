/*
 * Keeps simulator tuning per steering mode and pushes it into Simulator in layers.
 * ApplyParams(mode) writes the mode's custom setup or else the shared defaults, then parameters
 * unlocked in the saved input settings, then runtime overrides. Because each layer writes with
 * SetParam, a later layer wins wherever it sets the same parameter. Runtime overrides live in a
 * list that ResetOverrides creates, and it must run before applying or overriding. Getters resolve
 * a value in the same order without writing: override, then custom setup, then defaults, then the
 * value Simulator holds now.
 */
using PelvaLix;
using GameInput;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ControlsSetup : ScriptableSingleton<ControlsSetup>
{
    public DefaultSetup defaults;
    public List<Setup> custom;
    /// <summary>
    /// Stays null until ResetOverrides runs. Every Find on it, in ApplyParams, the Override methods
    /// and the getters, needs the list to exist.
    /// </summary>
    private List<Setup> m_runtimeOverrides;

    /// <summary>
    /// The mode passed to the last ApplyParams(mode). The Override methods write to Simulator
    /// straight away only when their mode matches this one.
    /// </summary>
    public SteeringMode lastSteeringMode { get; protected set; }


    public void ResetOverrides()
    {
        m_runtimeOverrides = new List<Setup>();
    }

    public void ApplyDefaultsParams()
    {
        if (defaults != null)
        {
            ApplyParams(defaults.floatParams, defaults.intParams);
        }
    }

    /// <summary>
    /// Applies only the first custom setup for the mode. It returns false when there is none, so
    /// the caller falls back to defaults.
    /// </summary>
    public bool ApplyCustomParams(SteeringMode steeringMode)
    {
        if (custom != null)
        {
            Setup setup = custom.Find(s => s.steeringMode == steeringMode);
            if (setup != null)
            {
                ApplyParams(setup.floatParams, setup.intParams);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Null lists are skipped, and entries are written in list order, so a parameter listed twice
    /// ends with its last value.
    /// </summary>
    private static void ApplyParams(List<FloatPair> floatParams, List<IntPair> intParams)
    {
        floatParams?.ForEach(param => Simulator.SetParamFloat(param.paramType, param.value));
        intParams?.ForEach(param => Simulator.SetParamInt(param.paramType, param.value));
    }

    /// <summary>
    /// With no custom list the method returns after the defaults, so neither the saved layer nor
    /// the override layer is applied. When a custom setup exists, the defaults are skipped, and any
    /// parameter it omits keeps whatever Simulator already held.
    /// </summary>
    public void ApplyParams(SteeringMode steeringMode)
    {
        lastSteeringMode = steeringMode;
        if (custom == null)
        {
            ApplyDefaultsParams();
            return;
        }

        if (!ApplyCustomParams(steeringMode))
        {
            ApplyDefaultsParams();
        }

        ApplyParamsFromSaves(steeringMode);
        ApplyOverrideParams(steeringMode);
    }

    /// <summary>
    /// With no saved list it may force the accel speed limit and calls the T248 step with
    /// needCreateSaveData false. Otherwise it calls that step with true, applies the saved setup
    /// for the mode, and then runs the non-custom preset step with ApplyParams as its callback.
    /// That last step can overwrite what the saved setup wrote.
    /// </summary>
    private void ApplyParamsFromSaves(SteeringMode steeringMode)
    {
        List<Setup> fromSaves = InputManager.settings.Params.customUnlockedPhysicsParams;
        if (fromSaves == null)
        {
            TryForceApplyLogitechSpeedModeToAccel(steeringMode);
            UIInputSettingsContext.TryOverrideAccelThrustT248(null, needCreateSaveData: false);
            return;
        }
        
        UIInputSettingsContext.TryOverrideAccelThrustT248(null, needCreateSaveData: true);

        Setup setup = fromSaves.Find(s => s.steeringMode == steeringMode);
        if ( setup != null )
        {
            ApplyParams(setup.floatParams, setup.intParams);
        }

        UIInputSettingsContext.TryApplyNonCustomPresetBySteeringMode(steeringMode, ApplyParams);
    }

    private void TryForceApplyLogitechSpeedModeToAccel(SteeringMode steeringMode)
    {
        // Axis and Buttons are skipped. Touch and LogitechWheel are skipped when the saved wheel
        // params already flag an accel override for that device. Every other mode gets
        // AccelCurveSpeedLimit overridden with the built-in TargetSpeedMode integer, converted to
        // float.
        if (steeringMode == SteeringMode.Axis || steeringMode == SteeringMode.Buttons) return;

        InputSettings.Parameters saves = InputManager.settings.Params;
        if (steeringMode == SteeringMode.Touch && saves.wheelParams.isThrustAccelOverrided) return;
        if (steeringMode == SteeringMode.LogitechWheel && saves.wheelParams.isLogitechAccelOverrided) return;

        int defaultTargetSpeedMode = GetBuiltInParamInt(steeringMode, ParamInt.TargetSpeedMode);
        OverrideParamFloat(steeringMode, ParamFloat.AccelCurveSpeedLimit, defaultTargetSpeedMode);
    }

    private void ApplyOverrideParams(SteeringMode steeringMode)
    {
        // Runs last in ApplyParams, so runtime overrides win over every earlier layer.
        Setup setup = m_runtimeOverrides.Find(s => s.steeringMode == steeringMode);
        if ( setup != null )
        {
            ApplyParams(setup.floatParams, setup.intParams);
        }
    }

    public void OverrideParamFloat(SteeringMode steerMode, ParamFloat paramType, float value)
    {
        // The override is recorded even for a mode that is not active. It reaches Simulator on the
        // next ApplyParams for that mode.
        SaveOverrideParam(steerMode, paramType, value);
        if (lastSteeringMode == steerMode)
        {
            Simulator.SetParamFloat(paramType, value);
        }
    }

    public void OverrideParamInt(SteeringMode steerMode, ParamInt paramType, int value)
    {
        SaveOverrideParam(steerMode, paramType, value);
        if (lastSteeringMode == steerMode)
        {
            Simulator.SetParamInt(paramType, value);
        }
    }

    /// <summary>
    /// Stores or updates the pair, then drops it when the value equals the built-in one, so the
    /// list keeps only real differences. For example, with a built-in value of 1.0, an override of
    /// 1.5 is kept, and a later override of 1.0 removes the pair, after which GetCurrentFloat
    /// returns 1.0. The comparison is exact float equality, and the mode's setup stays in the list
    /// even when it becomes empty.
    /// </summary>
    private void SaveOverrideParam(SteeringMode steerMode, ParamFloat paramType, float value)
    {
        Setup setup = GetOrCreateOverrideSetup( steerMode );
        FloatPair pair = setup.floatParams.Find(p => p.paramType == paramType);
        if (pair == null)
        {
            pair = new FloatPair { paramType = paramType };
            setup.floatParams.Add(pair);
        }

        pair.value = value;
        if (value == GetBuildInParamFloat(steerMode, paramType))
        {
            setup.floatParams.Remove(pair);
        }
    }

    /// <summary>
    /// The same rule of keeping only differences from the built-in value, applied to integer
    /// parameters.
    /// </summary>
    private void SaveOverrideParam(SteeringMode steerMode, ParamInt paramType, int value)
    {
        Setup setup = GetOrCreateOverrideSetup( steerMode );
        IntPair pair = setup.intParams.Find(p => p.paramType == paramType);
        if (pair == null)
        {
            pair = new IntPair { paramType = paramType };
            setup.intParams.Add(pair);
        }

        pair.value = value;
        if (value == GetBuiltInParamInt(steerMode, paramType))
        {
            setup.intParams.Remove(pair);
        }
    }

    /// <summary>
    /// On first use, creates a setup for the mode with both lists non-null, so the
    /// SaveOverrideParam methods can search and add to them directly.
    /// </summary>
    private Setup GetOrCreateOverrideSetup(SteeringMode steerMode)
    {
        Setup setup = m_runtimeOverrides.Find(s => s.steeringMode == steerMode);
        if (setup == null)
        {
            setup = new Setup {steeringMode = steerMode, floatParams = new List<FloatPair>(), intParams = new List<IntPair>()};
            m_runtimeOverrides.Add(setup);
        }

        return setup;
    }

    /// <summary>
    /// Ignores runtime overrides. It checks the custom setup for the mode, then the defaults, then
    /// the value Simulator holds now.
    /// </summary>
    public float GetBuildInParamFloat(SteeringMode steerMode, ParamFloat param)
    {
        if (GetFromSetup(custom, steerMode, param, out var value))
        {
            return value;
        }

        if (GetFromList(defaults.floatParams, param, out value))
        {
            return value;
        }

        return Simulator.GetParamFloat(param);
    }

    public int GetBuiltInParamInt(SteeringMode steerMode, ParamInt param)
    {
        if (GetFromSetup(custom, steerMode, param, out var value))
        {
            return value;
        }

        if (GetFromList(defaults.intParams, param, out value))
        {
            return value;
        }

        return Simulator.GetParamInt(param);
    }

    public void GetCurrentAndDefaultInt(SteeringMode steerMode, ParamInt param, out int current, out int defaultValue)
    {
        defaultValue = GetBuiltInParamInt(steerMode, param);
        current      = GetCurrentInt     (steerMode, param);
    }

    /// <summary>
    /// Returns the runtime override when one exists, otherwise the built-in value.
    /// </summary>
    public float GetCurrentFloat(SteeringMode steerMode, ParamFloat param)
    {
        if (GetFromSetup(m_runtimeOverrides, steerMode, param, out var value))
        {
            return value;
        }

        return GetBuildInParamFloat(steerMode, param);
    }

    /// <summary>
    /// The parameter shadows the field of the same name, and the method searches whichever setup
    /// list is passed, custom or overrides. It returns false when the mode has no setup or that
    /// setup lacks the parameter.
    /// </summary>
    private bool GetFromSetup(List<Setup> m_runtimeOverrides, SteeringMode steerMode, ParamFloat param, out float value)
    {
        Setup runtimeSetup = m_runtimeOverrides.Find(s => s.steeringMode == steerMode);
        if (runtimeSetup != null)
        {
            return GetFromList(runtimeSetup.floatParams, param, out value);
        }

        value = 0f;
        return false;
    }

    private bool GetFromList(List<FloatPair> list, ParamFloat param, out float value)
    {
        // The first matching pair wins. On a miss, value is set to 0, so only the returned bool
        // tells a stored 0 apart from a missing entry.
        FloatPair foundPair = list.Find(fp => fp.paramType == param);
        if (foundPair != null)
        {
            value = foundPair.value;
            return true;
        }

        value = 0f;
        return false;
    }

    public int GetCurrentInt(SteeringMode steerMode, ParamInt param)
    {
        if (GetFromSetup(m_runtimeOverrides, steerMode, param, out var value))
        {
            return value;
        }

        return GetBuiltInParamInt(steerMode, param);
    }

    private bool GetFromSetup(List<Setup> m_runtimeOverrides, SteeringMode steerMode, ParamInt param, out int value)
    {
        Setup runtimeSetup = m_runtimeOverrides.Find(s => s.steeringMode == steerMode);
        if (runtimeSetup != null)
        {
            return GetFromList(runtimeSetup.intParams, param, out value);
        }

        value = 0;
        return false;
    }

    private bool GetFromList(List<IntPair> list, ParamInt param, out int value)
    {
        IntPair foundPair = list.Find(fp => fp.paramType == param);
        if (foundPair != null)
        {
            value = foundPair.value;
            return true;
        }

        value = 0;
        return false;
    }



    [Serializable]
    public class IntPair
    {
        public ParamInt paramType;
        public int value;
    }

    [Serializable]
    public class FloatPair
    {
        public ParamFloat paramType;
        public float value;
    }

    /// <summary>
    /// Ties lists of float and int parameter values to one steering mode. The same shape is used
    /// for custom setups, saved setups and runtime overrides.
    /// </summary>
    [Serializable]
    public class Setup
    {
        public SteeringMode steeringMode;
        public List<FloatPair> floatParams;
        public List<IntPair> intParams;
    }

    /// <summary>
    /// Holds the parameter lists that apply to every mode that has no custom setup.
    /// </summary>
    [Serializable]
    public class DefaultSetup 
    {
        public List<FloatPair> floatParams;
        public List<IntPair> intParams;
    }
}
