// Stand-in for DOTween (DG.Tweening.Core): the tweener of one value of type T, read through a getter and
// written through a setter; the value plugins say how each type is interpolated.
using System;
using UnityEngine;

namespace DG.Tweening.Core
{
    public sealed class TweenerCore<T> : Tweener
    {
        public DOGetter<T> getter;
        public DOSetter<T> setter;
        public T startValue;
        public T endValue;
        public T changeValue;

        readonly ValuePlugin<T> m_plugin;
        readonly T m_endInput;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, ValuePlugin<T> plugin)
        {
            this.getter = getter;
            this.setter = setter;
            m_endInput = endValue;
            this.endValue = endValue;
            m_duration = Math.Max(0f, duration);
            m_plugin = plugin;
        }

        internal override bool Startup()
        {
            if (getter == null || setter == null)
                return false;
            startValue = getter();
            endValue = m_isRelative && m_plugin.add != null ? m_plugin.add(startValue, m_endInput) : m_endInput;
            if (m_plugin.subtract != null)
                changeValue = m_plugin.subtract(endValue, startValue);
            return true;
        }

        internal override void Render(float eased, int increments)
        {
            T from = startValue;
            T to = endValue;
            if (increments > 0 && m_plugin.add != null && m_plugin.scale != null)
            {
                T offset = m_plugin.scale(changeValue, increments);
                from = m_plugin.add(from, offset);
                to = m_plugin.add(to, offset);
            }
            T value = m_plugin.lerp(from, to, eased);
            if (m_snapping && m_plugin.snap != null)
                value = m_plugin.snap(value);
            setter(value);
        }
    }

    // how a value type is interpolated; add/subtract/scale are missing where relative and incremental tweens make no sense
    internal sealed class ValuePlugin<T>
    {
        public Func<T, T, float, T> lerp;
        public Func<T, T, T> add;
        public Func<T, T, T> subtract;
        public Func<T, float, T> scale;
        public Func<T, T> snap;
    }

    internal static class ValuePlugins
    {
        public static readonly ValuePlugin<float> floatPlugin = new ValuePlugin<float>
        {
            lerp = (a, b, t) => a + (b - a) * t,
            add = (a, b) => a + b,
            subtract = (a, b) => a - b,
            scale = (a, s) => a * s,
            snap = a => (float)Math.Round(a)
        };

        public static readonly ValuePlugin<int> intPlugin = new ValuePlugin<int>
        {
            lerp = (a, b, t) => (int)Math.Round(a + (b - a) * (double)t),
            add = (a, b) => a + b,
            subtract = (a, b) => a - b,
            scale = (a, s) => (int)Math.Round(a * (double)s)
        };

        public static readonly ValuePlugin<Vector2> vector2Plugin = new ValuePlugin<Vector2>
        {
            lerp = Vector2.LerpUnclamped,
            add = (a, b) => a + b,
            subtract = (a, b) => a - b,
            scale = (a, s) => a * s,
            snap = a => new Vector2((float)Math.Round(a.x), (float)Math.Round(a.y))
        };

        public static readonly ValuePlugin<Vector3> vector3Plugin = new ValuePlugin<Vector3>
        {
            lerp = Vector3.LerpUnclamped,
            add = (a, b) => a + b,
            subtract = (a, b) => a - b,
            scale = (a, s) => a * s,
            snap = a => new Vector3((float)Math.Round(a.x), (float)Math.Round(a.y), (float)Math.Round(a.z))
        };

        public static readonly ValuePlugin<Vector4> vector4Plugin = new ValuePlugin<Vector4>
        {
            lerp = Vector4.LerpUnclamped,
            add = (a, b) => a + b,
            subtract = (a, b) => a - b,
            scale = (a, s) => a * s,
            snap = a => new Vector4((float)Math.Round(a.x), (float)Math.Round(a.y), (float)Math.Round(a.z), (float)Math.Round(a.w))
        };

        public static readonly ValuePlugin<Color> colorPlugin = new ValuePlugin<Color>
        {
            lerp = Color.LerpUnclamped,
            add = (a, b) => a + b,
            subtract = (a, b) => a - b,
            scale = (a, s) => a * s
        };

        public static readonly ValuePlugin<Quaternion> quaternionPlugin = new ValuePlugin<Quaternion>
        {
            lerp = Quaternion.SlerpUnclamped
        };
    }
}
