// Stand-in for DOTween (DG.Tweening): the control and queries of one tween.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null && !t.isSequenced)
                t.Kill(complete);
        }

        public static void Complete(this Tween t)
        {
            t?.CompleteNow();
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && !t.isSequenced)
                t.SetPlaying(true);
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && !t.isSequenced)
                t.SetPlaying(false);
            return t;
        }

        public static void TogglePause(this Tween t)
        {
            if (t != null && !t.isSequenced)
                t.SetPlaying(!t.m_isPlaying);
        }

        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (t != null && !t.isSequenced)
                t.RewindNow(includeDelay, true);
        }

        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (t != null && !t.isSequenced)
                t.RewindNow(includeDelay, false);
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.m_isActive;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.m_isActive && t.m_isPlaying;
        }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null)
                return 0f;
            return includeLoops ? t.fullDuration : t.m_duration;
        }

        public static float Elapsed(this Tween t, bool includeLoops = true)
        {
            if (t == null)
                return 0f;
            if (includeLoops || t.m_duration <= 0f)
                return t.m_elapsed;
            return t.m_isComplete ? t.m_duration : t.m_elapsed - t.m_completedLoops * t.m_duration;
        }

        public static float Delay(this Tween t)
        {
            return t != null ? t.m_delay : 0f;
        }
    }
}
