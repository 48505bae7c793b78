// Stand-in for DG.Tweening.DOTweenModuleUI (DOTween's UI module): the DO... tweens on the UI that
// the game calls: CanvasGroup and Graphic fades, Graphic colours (TextMeshPro's texts are
// Graphics), Image fill, LayoutElement preferred size, and RectTransform anchored positions and
// shake. Each tween's target is the object it was called on.
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration).SetTarget(target);
        }

        // Fades the alpha only: the Graphic's own red, green and blue stay as they are meanwhile.
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
        {
            var end = target.color;
            end.a = endValue;
            var t = DOTween.To(() => target.color, x => target.color = x, end, duration);
            t.plugOptions.alphaOnly = true;
            return t.SetTarget(target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.To(() => target.color, x => target.color = x, endValue, duration).SetTarget(target);
        }

        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration)
        {
            return DOTween.To(() => target.fillAmount, x => target.fillAmount = x, Mathf.Clamp01(endValue), duration).SetTarget(target);
        }

        // Tweens preferredWidth (x) and preferredHeight (y) together.
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
        {
            var t = DOTween.To(() => new Vector2(target.preferredWidth, target.preferredHeight), x =>
            {
                target.preferredWidth = x.x;
                target.preferredHeight = x.y;
            }, endValue, duration);
            t.plugOptions.snapping = snapping;
            return t.SetTarget(target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            var t = DOTween.To(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration);
            t.plugOptions.snapping = snapping;
            return t.SetTarget(target);
        }

        public static TweenerCore<float, float, FloatOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            var t = DOTween.To(() => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration);
            t.plugOptions.snapping = snapping;
            return t.SetTarget(target);
        }

        public static TweenerCore<float, float, FloatOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            var t = DOTween.To(() => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration);
            t.plugOptions.snapping = snapping;
            return t.SetTarget(target);
        }

        // Shakes the anchored position around where it starts, within strength, about vibrato
        // jumps a second, each turning about half a turn give or take randomness degrees; with
        // fadeOut the shaking dies down to nothing. Ends where it started.
        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, Vector2 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            var plugin = OffsetPathPlugin.Shake(duration, strength, vibrato, randomness, fadeOut, snapping);
            return new TweenerCore<Vector3, Vector3, NoOptions>(() => target.anchoredPosition, x => target.anchoredPosition = x, Vector3.zero, duration, plugin)
                .SetTarget(target);
        }
    }
}
