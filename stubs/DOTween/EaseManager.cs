// Stand-in for DOTween (DG.Tweening.Core.Easing): the easing equations (Penner's curves), t from 0 to 1.
using System;

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        const float k_overshoot = 1.70158f;
        const float k_halfPi = (float)(Math.PI / 2.0);
        const float k_twoPi = (float)(Math.PI * 2.0);

        public static float Evaluate(Ease easeType, float t)
        {
            if (t <= 0f)
                return 0f;
            if (t >= 1f)
                return 1f;
            switch (easeType)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - (float)Math.Cos(t * k_halfPi);
                case Ease.OutSine:
                    return (float)Math.Sin(t * k_halfPi);
                case Ease.InOutSine:
                    return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad:
                    return t * t;
                case Ease.Unset:
                case Ease.OutQuad:
                    return -t * (t - 2f);
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : -2f * t * t + 4f * t - 1f;
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutCubic:
                    return Pow(t - 1f, 3) + 1f;
                case Ease.InOutCubic:
                    return t < 0.5f ? 4f * t * t * t : Pow(2f * t - 2f, 3) / 2f + 1f;
                case Ease.InQuart:
                    return Pow(t, 4);
                case Ease.OutQuart:
                    return 1f - Pow(t - 1f, 4);
                case Ease.InOutQuart:
                    return t < 0.5f ? 8f * Pow(t, 4) : 1f - Pow(2f * t - 2f, 4) / 2f;
                case Ease.InQuint:
                    return Pow(t, 5);
                case Ease.OutQuint:
                    return Pow(t - 1f, 5) + 1f;
                case Ease.InOutQuint:
                    return t < 0.5f ? 16f * Pow(t, 5) : Pow(2f * t - 2f, 5) / 2f + 1f;
                case Ease.InExpo:
                    return (float)Math.Pow(2.0, 10.0 * (t - 1f));
                case Ease.OutExpo:
                    return 1f - (float)Math.Pow(2.0, -10.0 * t);
                case Ease.InOutExpo:
                    return t < 0.5f
                        ? 0.5f * (float)Math.Pow(2.0, 20.0 * t - 10.0)
                        : 1f - 0.5f * (float)Math.Pow(2.0, -20.0 * t + 10.0);
                case Ease.InCirc:
                    return 1f - (float)Math.Sqrt(1f - t * t);
                case Ease.OutCirc:
                    return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InOutCirc:
                    return t < 0.5f
                        ? (1f - (float)Math.Sqrt(1f - 4f * t * t)) / 2f
                        : ((float)Math.Sqrt(1f - Pow(-2f * t + 2f, 2)) + 1f) / 2f;
                case Ease.InElastic:
                    return -(float)(Math.Pow(2.0, 10.0 * (t - 1f)) * Math.Sin((t - 1.075f) * k_twoPi / 0.3f));
                case Ease.OutElastic:
                    return (float)(Math.Pow(2.0, -10.0 * t) * Math.Sin((t - 0.075f) * k_twoPi / 0.3f)) + 1f;
                case Ease.InOutElastic:
                    {
                        double s = 2.0 * t - 1.0;
                        double k = (s - 0.1125) * k_twoPi / 0.45;
                        return t < 0.5f
                            ? (float)(-0.5 * Math.Pow(2.0, 10.0 * s) * Math.Sin(k))
                            : (float)(0.5 * Math.Pow(2.0, -10.0 * s) * Math.Sin(k) + 1.0);
                    }
                case Ease.InBack:
                    return t * t * ((k_overshoot + 1f) * t - k_overshoot);
                case Ease.OutBack:
                    {
                        float s = t - 1f;
                        return s * s * ((k_overshoot + 1f) * s + k_overshoot) + 1f;
                    }
                case Ease.InOutBack:
                    {
                        float c = k_overshoot * 1.525f;
                        return t < 0.5f
                            ? Pow(2f * t, 2) * ((c + 1f) * 2f * t - c) / 2f
                            : (Pow(2f * t - 2f, 2) * ((c + 1f) * (t * 2f - 2f) + c) + 2f) / 2f;
                    }
                case Ease.InBounce:
                    return 1f - OutBounce(1f - t);
                case Ease.OutBounce:
                    return OutBounce(t);
                case Ease.InOutBounce:
                    return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                default:
                    return t;
            }
        }

        static float Pow(float value, int power)
        {
            float result = 1f;
            for (int i = 0; i < power; i++)
                result *= value;
            return result;
        }

        static float OutBounce(float t)
        {
            const float n = 7.5625f;
            const float d = 2.75f;
            if (t < 1f / d)
                return n * t * t;
            if (t < 2f / d)
            {
                t -= 1.5f / d;
                return n * t * t + 0.75f;
            }
            if (t < 2.5f / d)
            {
                t -= 2.25f / d;
                return n * t * t + 0.9375f;
            }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
