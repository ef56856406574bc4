// Stand-in for DOTween (DG.Tweening): the static entry point - settings, generic To tweens, sequences and
// the operations on tweens found by target or id.
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public interface IDOTweenInit
    {
        IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
    }

    public static class DOTween
    {
        sealed class InitResult : IDOTweenInit
        {
            public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity)
            {
                return this;
            }
        }

        public static readonly string Version = "1.2 (stand-in)";
        public static bool useSafeMode = true;
        public static LogBehaviour logBehaviour = LogBehaviour.ErrorsOnly;
        public static float timeScale = 1f;
        public static Ease defaultEaseType = Ease.OutQuad;
        public static LoopType defaultLoopType = LoopType.Restart;
        public static bool defaultAutoKill = true;
        public static bool defaultRecyclable;
        public static bool initialized { get; private set; }

        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            if (recycleAllByDefault.HasValue)
                defaultRecyclable = recycleAllByDefault.Value;
            if (useSafeMode.HasValue)
                DOTween.useSafeMode = useSafeMode.Value;
            if (logBehaviour.HasValue)
                DOTween.logBehaviour = logBehaviour.Value;
            initialized = true;
            TweenManager.EnsureRunner();
            return new InitResult();
        }

        public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return ApplyTo(getter, setter, endValue, duration, ValuePlugins.floatPlugin);
        }

        public static TweenerCore<int> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return ApplyTo(getter, setter, endValue, duration, ValuePlugins.intPlugin);
        }

        public static TweenerCore<Vector2> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return ApplyTo(getter, setter, endValue, duration, ValuePlugins.vector2Plugin);
        }

        public static TweenerCore<Vector3> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return ApplyTo(getter, setter, endValue, duration, ValuePlugins.vector3Plugin);
        }

        public static TweenerCore<Vector4> To(DOGetter<Vector4> getter, DOSetter<Vector4> setter, Vector4 endValue, float duration)
        {
            return ApplyTo(getter, setter, endValue, duration, ValuePlugins.vector4Plugin);
        }

        public static TweenerCore<Color> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return ApplyTo(getter, setter, endValue, duration, ValuePlugins.colorPlugin);
        }

        internal static TweenerCore<Quaternion> To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Quaternion endValue, float duration)
        {
            return ApplyTo(getter, setter, endValue, duration, ValuePlugins.quaternionPlugin);
        }

        static TweenerCore<T> ApplyTo<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, ValuePlugin<T> plugin)
        {
            var tweener = new TweenerCore<T>(getter, setter, endValue, duration, plugin);
            TweenManager.Add(tweener);
            return tweener;
        }

        public static Sequence Sequence()
        {
            var sequence = new Sequence();
            TweenManager.Add(sequence);
            return sequence;
        }

        static List<Tween> Find(object targetOrId)
        {
            var found = new List<Tween>();
            if (targetOrId == null)
                return found;
            foreach (Tween tween in TweenManager.activeTweens)
            {
                if (ReferenceEquals(tween.target, targetOrId) || Equals(tween.id, targetOrId))
                    found.Add(tween);
            }
            return found;
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            List<Tween> tweens = Find(targetOrId);
            foreach (Tween tween in tweens)
                tween.Kill(complete);
            return tweens.Count;
        }

        public static int Complete(object targetOrId)
        {
            List<Tween> tweens = Find(targetOrId);
            foreach (Tween tween in tweens)
                tween.CompleteNow();
            return tweens.Count;
        }

        public static int Pause(object targetOrId)
        {
            List<Tween> tweens = Find(targetOrId);
            foreach (Tween tween in tweens)
                tween.SetPlaying(false);
            return tweens.Count;
        }

        public static int Play(object targetOrId)
        {
            List<Tween> tweens = Find(targetOrId);
            foreach (Tween tween in tweens)
                tween.SetPlaying(true);
            return tweens.Count;
        }

        public static int Restart(object targetOrId, bool includeDelay = true)
        {
            List<Tween> tweens = Find(targetOrId);
            foreach (Tween tween in tweens)
                tween.RewindNow(includeDelay, true);
            return tweens.Count;
        }

        public static int Rewind(object targetOrId, bool includeDelay = true)
        {
            List<Tween> tweens = Find(targetOrId);
            foreach (Tween tween in tweens)
                tween.RewindNow(includeDelay, false);
            return tweens.Count;
        }
    }
}
