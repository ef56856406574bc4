// Stand-in for DOTween (DG.Tweening): the chained settings of tweens (ease, delay, loops, update mode,
// callbacks) and the building of sequences.
using System;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            if (t != null && t.m_isActive && !t.isSequenced)
                t.m_autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetId<T>(this T t, object objectId) where T : Tween
        {
            if (t != null)
                t.id = objectId;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null)
                t.target = target;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            return SetLoops(t, loops, t != null ? t.m_loopType : DOTween.defaultLoopType);
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || !t.m_isActive || t.isSequenced || t.m_started)
                return t;
            t.m_loops = loops < 0 ? -1 : loops == 0 ? 1 : loops;
            t.m_loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.m_isActive)
                t.m_ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t == null || !t.m_isActive || t.isSequenced || t.m_started)
                return t;
            t.m_delay = Math.Max(0f, delay);
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            if (t != null && t.m_isActive && !t.m_started && !(t is Sequence))
                t.m_isRelative = isRelative;
            return t;
        }

        // true: the tween runs on unscaled time, so it ignores Time.timeScale
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null && t.m_isActive)
                t.m_isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.m_isActive)
                t.m_onStart = action;
            return t;
        }

        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.m_isActive)
                t.onPlay = action;
            return t;
        }

        public static T OnPause<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.m_isActive)
                t.onPause = action;
            return t;
        }

        public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.m_isActive)
                t.onRewind = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.m_isActive)
                t.onUpdate = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.m_isActive)
                t.onStepComplete = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.m_isActive)
                t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.m_isActive)
                t.onKill = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (CanBuild(s))
                s.AppendTween(t);
            return s;
        }

        public static Sequence Prepend(this Sequence s, Tween t)
        {
            if (CanBuild(s))
                s.PrependTween(t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            if (CanBuild(s))
                s.JoinTween(t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (CanBuild(s))
                s.InsertTween(atPosition, t);
            return s;
        }

        // a sequence can only be built until it starts playing
        static bool CanBuild(Sequence s)
        {
            return s != null && s.m_isActive && !s.m_started;
        }
    }
}
