// Stand-in for DOTween (DG.Tweening): a sequence plays the tweens and callbacks placed on its timeline
// (Append/Join/Insert/Prepend, intervals, callbacks); its loops and ease apply to the whole timeline.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float start;
            public Tween tween;
            public TweenCallback callback;
            public int order;
        }

        readonly List<Item> m_items = new List<Item>();
        float m_lastAppendStart;
        float m_lastTimelinePosition = -1f;
        int m_lastLoopIndex = -1;
        int m_order;

        internal Sequence()
        {
            m_ease = Ease.Linear;
        }

        internal void InsertTween(float atPosition, Tween tween)
        {
            if (tween == null || !tween.m_isActive || tween.isSequenced || tween == this)
                return;
            TweenManager.Remove(tween);
            tween.m_sequenceParent = this;
            tween.m_isPlaying = false;
            tween.m_autoKill = false;
            if (tween.m_loops < 0)
                tween.m_loops = 1;
            atPosition = Math.Max(0f, atPosition);
            AddItem(new Item { start = atPosition + tween.m_delay, tween = tween });
            m_lastAppendStart = atPosition;
            m_duration = Math.Max(m_duration, atPosition + tween.m_delay + tween.fullDuration);
        }

        internal void AppendTween(Tween tween)
        {
            InsertTween(m_duration, tween);
        }

        internal void JoinTween(Tween tween)
        {
            InsertTween(m_lastAppendStart, tween);
        }

        internal void PrependTween(Tween tween)
        {
            if (tween == null || !tween.m_isActive || tween.isSequenced || tween == this)
                return;
            float shift = tween.m_delay + (tween.m_loops < 0 ? tween.m_duration : tween.fullDuration);
            Shift(shift);
            InsertTween(0f, tween);
        }

        internal void AddCallback(float atPosition, TweenCallback callback)
        {
            if (callback == null)
                return;
            atPosition = Math.Max(0f, atPosition);
            AddItem(new Item { start = atPosition, callback = callback });
            m_duration = Math.Max(m_duration, atPosition);
        }

        void Shift(float amount)
        {
            foreach (Item item in m_items)
                item.start += amount;
            m_duration += amount;
            m_lastAppendStart += amount;
        }

        // items stay sorted by start; items with the same start keep the order they were added in
        void AddItem(Item item)
        {
            item.order = m_order++;
            int index = m_items.Count;
            while (index > 0 && m_items[index - 1].start > item.start)
                index--;
            m_items.Insert(index, item);
        }

        internal override bool Startup()
        {
            return true;
        }

        internal override void OnRewound()
        {
            m_lastTimelinePosition = -1f;
            m_lastLoopIndex = -1;
        }

        internal override void OnKilled()
        {
            foreach (Item item in m_items)
            {
                if (item.tween != null && item.tween.m_isActive)
                {
                    item.tween.m_isActive = false;
                    item.tween.OnKilled();
                }
            }
        }

        internal override void ApplyPosition(float position, int loopIndex)
        {
            bool backwards = m_loopType == LoopType.Yoyo && (loopIndex & 1) == 1;
            if (loopIndex != m_lastLoopIndex)
            {
                // a restarted loop begins before the timeline again; a yoyo loop turns round where it is
                if (m_lastLoopIndex >= 0 && m_loopType != LoopType.Yoyo)
                    m_lastTimelinePosition = -1f;
                m_lastLoopIndex = loopIndex;
            }
            float t = m_duration > 0f ? position / m_duration : 1f;
            if (backwards)
                t = 1f - t;
            float timeline = m_duration * Core.Easing.EaseManager.Evaluate(m_ease, t);
            RenderTimeline(timeline);
        }

        void RenderTimeline(float position)
        {
            float previous = m_lastTimelinePosition;
            m_lastTimelinePosition = position;
            Item[] items = m_items.ToArray();

            // tweens not reached yet go back to their start, the latest first
            for (int i = items.Length - 1; i >= 0; i--)
            {
                Tween tween = items[i].tween;
                if (tween == null || !tween.m_isActive || position >= items[i].start)
                    continue;
                if (tween.m_started && (tween.m_elapsed > 0f || tween.m_isComplete))
                    tween.GotoElapsed(0f, false);
            }

            // then the reached ones are shown in timeline order, and callbacks passed over are called
            bool forward = position >= previous;
            foreach (Item item in items)
            {
                if (!m_isActive)
                    return;
                if (item.tween != null)
                {
                    Tween tween = item.tween;
                    if (!tween.m_isActive || position < item.start)
                        continue;
                    float local = position - item.start;
                    if (tween.m_isComplete && local >= tween.fullDuration)
                        continue;
                    tween.GotoElapsed(local, forward);
                }
                else if (item.callback != null)
                {
                    bool passed = forward
                        ? item.start > previous && item.start <= position
                        : item.start < previous && item.start >= position;
                    if (passed)
                        Call(item.callback);
                }
            }
        }
    }
}
