// Stand-in for DOTween (DG.Tweening): the shortcuts that tween a Transform, and the kill/complete of all
// tweens whose target is a given component.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Shortcut(DOTween.To(() => target.position, x => target.position = x, endValue, duration), target, snapping);
        }

        public static TweenerCore<float> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return MoveAxis(target, 0, false, endValue, duration, snapping);
        }

        public static TweenerCore<float> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return MoveAxis(target, 1, false, endValue, duration, snapping);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, false, endValue, duration, mode);
        }

        public static TweenerCore<Vector3> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Shortcut(DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration), target, false);
        }

        public static TweenerCore<Vector3> DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static TweenerCore<float> DOScaleY(this Transform target, float endValue, float duration)
        {
            return ScaleAxis(target, 1, endValue, duration);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        internal static T Shortcut<T>(T tween, object target, bool snapping) where T : Tweener
        {
            tween.target = target;
            tween.m_snapping = snapping;
            return tween;
        }

        static TweenerCore<float> MoveAxis(Transform target, int axis, bool local, float endValue, float duration, bool snapping)
        {
            TweenerCore<float> tween = DOTween.To(
                () => (local ? target.localPosition : target.position)[axis],
                x =>
                {
                    Vector3 position = local ? target.localPosition : target.position;
                    position[axis] = x;
                    if (local)
                        target.localPosition = position;
                    else
                        target.position = position;
                },
                endValue, duration);
            return Shortcut(tween, target, snapping);
        }

        static TweenerCore<float> ScaleAxis(Transform target, int axis, float endValue, float duration)
        {
            TweenerCore<float> tween = DOTween.To(
                () => target.localScale[axis],
                x =>
                {
                    Vector3 scale = target.localScale;
                    scale[axis] = x;
                    target.localScale = scale;
                },
                endValue, duration);
            return Shortcut(tween, target, false);
        }

        static Tweener Rotate(Transform target, bool local, Vector3 endValue, float duration, RotateMode mode)
        {
            switch (mode)
            {
                case RotateMode.FastBeyond360:
                    // the Euler angles themselves are tweened, so a turn of more than 360 degrees is kept
                    return Shortcut(DOTween.To(
                        () => local ? target.localEulerAngles : target.eulerAngles,
                        x =>
                        {
                            if (local)
                                target.localRotation = Quaternion.Euler(x);
                            else
                                target.rotation = Quaternion.Euler(x);
                        },
                        endValue, duration), target, false);
                case RotateMode.WorldAxisAdd:
                case RotateMode.LocalAxisAdd:
                    {
                        // endValue is added to the rotation the tween starts from, around world or local axes
                        Quaternion baseRotation = Quaternion.identity;
                        bool localAxes = mode == RotateMode.LocalAxisAdd;
                        return Shortcut(DOTween.To(
                            () =>
                            {
                                baseRotation = local ? target.localRotation : target.rotation;
                                return Vector3.zero;
                            },
                            x =>
                            {
                                Quaternion added = localAxes ? baseRotation * Quaternion.Euler(x) : Quaternion.Euler(x) * baseRotation;
                                if (local)
                                    target.localRotation = added;
                                else
                                    target.rotation = added;
                            },
                            endValue, duration), target, false);
                    }
                default:
                    // the shortest way to the end rotation
                    return Shortcut(DOTween.To(
                        () => local ? target.localRotation : target.rotation,
                        x =>
                        {
                            if (local)
                                target.localRotation = x;
                            else
                                target.rotation = x;
                        },
                        Quaternion.Euler(endValue), duration), target, false);
            }
        }
    }
}
