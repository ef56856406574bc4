// Stand-in for DOTween (DG.Tweening.Core): the live tweens and the hidden DontDestroyOnLoad object whose
// Update advances them by Time.deltaTime (or the unscaled delta for SetUpdate(true)).
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    internal static class TweenManager
    {
        static readonly List<Tween> s_tweens = new List<Tween>();
        static DOTweenComponent s_runner;

        internal static IEnumerable<Tween> activeTweens
        {
            get
            {
                foreach (Tween tween in s_tweens.ToArray())
                {
                    if (tween.m_isActive)
                        yield return tween;
                }
            }
        }

        internal static void Add(Tween tween)
        {
            EnsureRunner();
            s_tweens.Add(tween);
        }

        internal static void Remove(Tween tween)
        {
            s_tweens.Remove(tween);
        }

        internal static void EnsureRunner()
        {
            if (s_runner)
                return;
            var go = new GameObject("[DOTween]");
            go.hideFlags = HideFlags.HideAndDontSave;
            Object.DontDestroyOnLoad(go);
            s_runner = go.AddComponent<DOTweenComponent>();
        }

        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween tween in s_tweens.ToArray())
            {
                if (!tween.m_isActive || tween.isSequenced)
                    continue;
                tween.Advance(tween.m_isIndependentUpdate ? unscaledDeltaTime : deltaTime);
            }
            s_tweens.RemoveAll(t => !t.m_isActive || t.isSequenced);
        }

        // the runner went away (the player loop was reset): its tweens go with it
        internal static void OnRunnerDestroyed(DOTweenComponent runner)
        {
            if (!ReferenceEquals(s_runner, runner))
                return;
            s_runner = null;
            foreach (Tween tween in s_tweens.ToArray())
                tween.m_isActive = false;
            s_tweens.Clear();
        }
    }

    [AddComponentMenu("")]
    public sealed class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            TweenManager.Update(Time.deltaTime * DOTween.timeScale, Time.unscaledDeltaTime * DOTween.timeScale);
        }

        void OnDestroy()
        {
            TweenManager.OnRunnerDestroyed(this);
        }
    }
}
