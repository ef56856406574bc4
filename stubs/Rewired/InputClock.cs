// Stand-in for the Rewired input plug-in (Rewired): the input update. Rewired reads its input sources once per frame
// before the game's Update, and once per fixed step for code running in FixedUpdate; here a hidden object that runs
// first in both loops takes the samples, and any read in a frame or step not yet sampled takes one itself.
using System;
using System.Reflection;
using UnityEngine;

namespace Rewired
{
    internal static class InputClock
    {
        internal const int UpdateView = 0;
        internal const int FixedView = 1;

        static int s_frame = int.MinValue;
        static float s_fixedTime = float.NaN;
        static bool s_driverInFixedStep;
        static bool s_creatingDriver;
        static RewiredUpdater s_driver;
        static readonly Func<bool> s_inFixedTimeStep = FindFixedStepProbe();

        // which set of samples the current code reads: the frame's or the fixed step's
        internal static int view { get; private set; }

        internal static void Sync()
        {
            EnsureDriver();
            int frame = Time.frameCount;
            if (frame < s_frame)
                s_fixedTime = float.NaN; // the player loop was reset
            if (s_inFixedTimeStep())
            {
                view = FixedView;
                float fixedTime = Time.fixedTime;
                if (fixedTime != s_fixedTime)
                {
                    s_fixedTime = fixedTime;
                    ReInput.Sample(FixedView);
                }
            }
            else
            {
                view = UpdateView;
                if (frame != s_frame)
                {
                    s_frame = frame;
                    ReInput.Sample(UpdateView);
                }
            }
        }

        internal static void EnsureDriver()
        {
            if (s_driver || s_creatingDriver)
                return;
            s_creatingDriver = true;
            try
            {
                var go = new GameObject("Rewired Input Manager");
                go.hideFlags = HideFlags.HideAndDontSave;
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_driver = go.AddComponent<RewiredUpdater>();
            }
            finally
            {
                s_creatingDriver = false;
            }
        }

        internal static void Reset()
        {
            if (s_driver)
                UnityEngine.Object.Destroy(s_driver.gameObject);
            s_driver = null;
            s_frame = int.MinValue;
            s_fixedTime = float.NaN;
            s_driverInFixedStep = false;
        }

        internal static void OnDriverFixedUpdate()
        {
            s_driverInFixedStep = true;
            Sync();
        }

        internal static void OnDriverUpdate()
        {
            s_driverInFixedStep = false;
            Sync();
        }

        // Unity's Time.inFixedTimeStep where the engine stand-in has it; otherwise the hidden object's own loop tells
        static Func<bool> FindFixedStepProbe()
        {
            PropertyInfo property = typeof(Time).GetProperty("inFixedTimeStep", BindingFlags.Public | BindingFlags.Static);
            if (property != null && property.PropertyType == typeof(bool))
                return (Func<bool>)property.GetGetMethod().CreateDelegate(typeof(Func<bool>));
            return () => s_driverInFixedStep;
        }
    }

    [DefaultExecutionOrder(-10000)]
    internal sealed class RewiredUpdater : MonoBehaviour
    {
        void FixedUpdate()
        {
            InputClock.OnDriverFixedUpdate();
        }

        void Update()
        {
            InputClock.OnDriverUpdate();
        }
    }
}
