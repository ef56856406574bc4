using UnityEngine;

namespace SyncMultiplayer
{
    /// <summary>
    /// Millisecond clocks of the network code and the phase of the player loop the game is in. SmartFox events
    /// that arrive outside the Update phase are queued by SmartfoxClient and handled in Update.
    /// </summary>
    public static class PreciseTime
    {
        public enum PlayerLoopPhase
        {
            Initialization,
            FixedUpdate,
            Update,
            PreLateUpdate,
            PostLateUpdate
        }

        private static double m_fixedUnscaledTime;
        private static bool m_tracking;

        // Update until the phase trackers run: without them every event is handled at once
        public static PlayerLoopPhase loopPhase { get; private set; } = PlayerLoopPhase.Update;

        // real time since start (requests sent to the server and their answers), on the clock of unscaledTimeMs
        public static long realTimeMs => (long)(Time.realtimeSinceStartupAsDouble * 1000.0);

        public static long unscaledTimeMs => (long)(Time.unscaledTimeAsDouble * 1000.0);

        public static long unscaledDeltaTimeMs => (long)System.Math.Round(Time.unscaledDeltaTime * 1000.0);

        public static long fixedTimeMs => (long)System.Math.Round(Time.fixedTime * 1000.0);

        // the unscaled time of the last fixed step
        public static long fixedUnscaledTimeMs => m_tracking
            ? (long)System.Math.Round(m_fixedUnscaledTime * 1000.0)
            : fixedTimeMs;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void StartTracking()
        {
            if (m_tracking)
            {
                return;
            }
            m_tracking = true;
            m_fixedUnscaledTime = Time.fixedTime;
            var go = new GameObject("PreciseTime");
            go.AddComponent<EarlyPhaseTracker>();
            go.AddComponent<LatePhaseTracker>();
            Object.DontDestroyOnLoad(go);
        }

        // first of every message: the phase starts
        [DefaultExecutionOrder(-32000)]
        private class EarlyPhaseTracker : MonoBehaviour
        {
            private void FixedUpdate()
            {
                m_fixedUnscaledTime += Time.fixedUnscaledDeltaTime;
                loopPhase = PlayerLoopPhase.FixedUpdate;
            }

            private void Update()
            {
                loopPhase = PlayerLoopPhase.Update;
            }

            private void LateUpdate()
            {
                loopPhase = PlayerLoopPhase.PreLateUpdate;
            }

            private void OnDestroy()
            {
                m_tracking = false;
                loopPhase = PlayerLoopPhase.Update;
            }
        }

        // last of every frame: the end of the frame until the next one starts
        [DefaultExecutionOrder(32000)]
        private class LatePhaseTracker : MonoBehaviour
        {
            private void LateUpdate()
            {
                loopPhase = PlayerLoopPhase.PostLateUpdate;
            }
        }
    }
}
