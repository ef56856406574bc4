// Stand-in for DOTween (DG.Tweening): the base of tweeners and sequences. A tween's timeline is its delay, then
// its loops of `duration` seconds; the player loop advances it (TweenManager) or a sequence renders it.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public object id;
        public object target;
        public float timeScale = 1f;

        public TweenCallback onPlay;
        public TweenCallback onPause;
        public TweenCallback onRewind;
        public TweenCallback onUpdate;
        public TweenCallback onStepComplete;
        public TweenCallback onComplete;
        public TweenCallback onKill;

        internal TweenCallback m_onStart;
        internal float m_duration;
        internal float m_delay;
        internal float m_elapsedDelay;
        internal float m_elapsed;
        internal int m_loops = 1;
        internal int m_completedLoops;
        internal LoopType m_loopType = DOTween.defaultLoopType;
        internal Ease m_ease = DOTween.defaultEaseType;
        internal bool m_isIndependentUpdate;
        internal bool m_autoKill = DOTween.defaultAutoKill;
        internal bool m_isRelative;
        internal bool m_isPlaying = true;
        internal bool m_isActive = true;
        internal bool m_started;
        internal bool m_isComplete;
        internal Sequence m_sequenceParent;

        internal bool isSequenced => m_sequenceParent != null;

        // the length of all loops without the delay; infinite loops never end
        internal float fullDuration => m_loops < 0 ? float.PositiveInfinity : m_duration * Math.Max(1, m_loops);

        // captures the start values; false when the target can't be read (the tween is then killed)
        internal abstract bool Startup();

        // shows the state at `position` seconds into loop number `loopIndex`
        internal abstract void ApplyPosition(float position, int loopIndex);

        internal virtual void OnRewound()
        {
        }

        internal virtual void OnKilled()
        {
        }

        // safe mode: a tween whose Unity target was destroyed dies quietly instead of throwing
        internal bool IsTargetDestroyed()
        {
            return DOTween.useSafeMode && target is UnityEngine.Object unityObject && unityObject == null;
        }

        // called by the player loop with this tween's delta time
        internal void Advance(float deltaTime)
        {
            if (!m_isActive || !m_isPlaying)
                return;
            deltaTime *= timeScale;
            if (m_elapsedDelay < m_delay)
            {
                m_elapsedDelay += deltaTime;
                if (m_elapsedDelay < m_delay)
                    return;
                deltaTime = m_elapsedDelay - m_delay;
                m_elapsedDelay = m_delay;
            }
            GotoElapsed(m_elapsed + deltaTime, true);
            if (m_isActive && m_isComplete && m_autoKill)
                Kill(false);
        }

        // shows the state `elapsed` seconds after the delay; with callbacks it reports updates, loops and the end
        internal void GotoElapsed(float elapsed, bool callbacks)
        {
            if (!m_isActive)
                return;
            if (IsTargetDestroyed())
            {
                Kill(false);
                return;
            }
            if (!m_started)
            {
                m_started = true;
                bool ready;
                try
                {
                    ready = Startup();
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("DOTween: the tween's target could not be read, the tween is killed (" + ex.Message + ")");
                    ready = false;
                }
                if (!ready)
                {
                    Kill(false);
                    return;
                }
                if (callbacks)
                    Call(m_onStart);
            }

            int loops = m_loops < 0 ? -1 : Math.Max(1, m_loops);
            float e = Math.Max(0f, Math.Min(elapsed, fullDuration));
            int completed;
            int loopIndex;
            float position;
            bool finished;
            if (m_duration <= 0f)
            {
                finished = true;
                completed = loops < 0 ? 1 : loops;
                loopIndex = completed - 1;
                position = 0f;
            }
            else
            {
                completed = (int)Math.Min(int.MaxValue - 1, Math.Floor(e / m_duration));
                finished = loops >= 0 && completed >= loops;
                if (finished)
                {
                    completed = loops;
                    loopIndex = loops - 1;
                    position = m_duration;
                }
                else
                {
                    loopIndex = completed;
                    position = e - completed * m_duration;
                }
            }

            m_elapsed = e;
            int previous = m_completedLoops;
            try
            {
                // a loop that ended within this step is shown at its end before the next one begins
                if (callbacks && m_duration > 0f && completed > previous && loopIndex != previous)
                    ApplyPosition(m_duration, previous);
                // an empty timeline runs all its loops at once
                if (m_duration <= 0f)
                {
                    for (int i = previous; i < loopIndex && m_isActive; i++)
                        ApplyPosition(0f, i);
                }
                if (m_isActive)
                    ApplyPosition(position, loopIndex);
            }
            catch (Exception ex)
            {
                if (!DOTween.useSafeMode)
                    throw;
                Debug.LogWarning("DOTween: the tween's target could not be set, the tween is killed (" + ex.Message + ")");
                Kill(false);
                return;
            }
            if (!m_isActive)
                return;
            m_completedLoops = completed;
            if (callbacks)
            {
                Call(onUpdate);
                for (int i = previous; i < completed && m_isActive; i++)
                    Call(onStepComplete);
            }
            if (finished)
            {
                if (!m_isComplete)
                {
                    m_isComplete = true;
                    m_isPlaying = false;
                    if (callbacks)
                        Call(onComplete);
                }
            }
            else
            {
                m_isComplete = false;
            }
        }

        internal void CompleteNow()
        {
            if (!m_isActive || m_loops < 0 || isSequenced)
                return;
            m_elapsedDelay = m_delay;
            GotoElapsed(fullDuration, true);
            if (m_isActive && m_autoKill)
                Kill(false);
        }

        internal void Kill(bool complete)
        {
            if (!m_isActive)
                return;
            if (complete)
            {
                m_elapsedDelay = m_delay;
                GotoElapsed(m_loops < 0 ? (m_completedLoops + 1) * m_duration : fullDuration, true);
            }
            if (!m_isActive)
                return;
            m_isActive = false;
            m_isPlaying = false;
            OnKilled();
            Call(onKill);
            TweenManager.Remove(this);
        }

        internal void RewindNow(bool includeDelay, bool play)
        {
            if (!m_isActive)
                return;
            bool wasRewound = m_elapsed <= 0f && !m_isComplete;
            m_elapsedDelay = includeDelay ? 0f : m_delay;
            m_isComplete = false;
            OnRewound();
            if (m_started)
                GotoElapsed(0f, false);
            m_completedLoops = 0;
            m_elapsed = 0f;
            if (!wasRewound)
                Call(onRewind);
            SetPlaying(play);
        }

        internal void SetPlaying(bool play)
        {
            if (!m_isActive || m_isPlaying == play || (play && m_isComplete))
                return;
            m_isPlaying = play;
            Call(play ? onPlay : onPause);
        }

        internal static void Call(TweenCallback callback)
        {
            if (callback == null)
                return;
            if (!DOTween.useSafeMode)
            {
                callback();
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    // a tween that moves one value
    public abstract class Tweener : Tween
    {
        internal bool m_snapping;

        internal override void ApplyPosition(float position, int loopIndex)
        {
            float t = m_duration > 0f ? position / m_duration : 1f;
            if (m_loopType == LoopType.Yoyo && (loopIndex & 1) == 1)
                t = 1f - t;
            float eased = Core.Easing.EaseManager.Evaluate(m_ease, t);
            Render(eased, m_loopType == LoopType.Incremental ? loopIndex : 0);
        }

        // sets the value at the eased fraction; `increments` loops of change are added for incremental loops
        internal abstract void Render(float eased, int increments);
    }
}
