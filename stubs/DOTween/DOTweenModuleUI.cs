// Stand-in for DOTween's UI module (DG.Tweening, DOTweenModuleUI): shortcuts that tween UI graphics,
// canvas groups, sliders and rect transforms.
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static TweenerCore<float> DOFade(this Graphic target, float endValue, float duration)
        {
            TweenerCore<float> tween = DOTween.To(
                () => target.color.a,
                x =>
                {
                    Color color = target.color;
                    color.a = x;
                    target.color = color;
                },
                endValue, duration);
            return ShortcutExtensions.Shortcut(tween, target, false);
        }

        public static TweenerCore<float> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return ShortcutExtensions.Shortcut(DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration), target, false);
        }

        public static TweenerCore<float> DOValue(this Slider target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Shortcut(DOTween.To(() => target.value, x => target.value = x, endValue, duration), target, snapping);
        }
    }
}
