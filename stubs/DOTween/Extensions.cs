// Stands in for DOTween's extension methods (DG.Tweening: ShortcutExtensions, DOTweenModuleUI,
// TweenSettingsExtensions, TweenExtensions): the DO* shortcuts the client calls, the settings it
// chains on them and Kill. Tweens made here are driven by DOTween.Step.
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>Kills the live tweens made on this target; with complete they first jump to their end.</summary>
        public static void DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
            => Make(target, () => target.position, x => target.position = x, endValue, duration);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
            => Make(target, () => target.position.y, y => { Vector3 v = target.position; target.position = new Vector3(v.x, y, v.z); }, endValue, duration);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
            => Make(target, () => target.localPosition, x => target.localPosition = x, endValue, duration);

        /// <summary>
        /// snapping is ignored; in DOTween it rounds each value set to a whole number.
        /// </summary>
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => Make(target, () => target.localPosition.x, x => { Vector3 v = target.localPosition; target.localPosition = new Vector3(x, v.y, v.z); }, endValue, duration);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
            => Make(target, () => target.localPosition.y, y => { Vector3 v = target.localPosition; target.localPosition = new Vector3(v.x, y, v.z); }, endValue, duration);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
            => DOTween.Add(new TweenerCore<Vector3>(target, () => target.localEulerAngles, x => target.localEulerAngles = x, endValue, duration, Lerp.Angles));

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Make(target, () => target.localScale, x => target.localScale = x, endValue, duration);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        /// <summary>
        /// snapping is ignored here, where DOTween rounds each shaken value to a whole number.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
            => DOTween.Add(new TweenerCore<Vector3>(target, () => target.localPosition, x => target.localPosition = x, default(Vector3), duration,
                Shake(new Vector3(strength, strength, 0f), vibrato, duration, fadeOut)));

        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut)
            => DOTween.Add(new TweenerCore<Vector3>(target, () => target.localEulerAngles, x => target.localEulerAngles = x, default(Vector3), duration,
                Shake(strength, vibrato, duration, fadeOut)));

        internal static Tweener Make(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => DOTween.Add(new TweenerCore<float>(target, getter, setter, endValue, duration, Lerp.Float));

        internal static Tweener Make(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => DOTween.Add(new TweenerCore<Vector3>(target, getter, setter, endValue, duration, Lerp.Vector3));

        /// <summary>
        /// An even swing around the start value, vibrato times a second, ending on the start value; the
        /// random part of a real shake is left out.
        /// </summary>
        private static Func<Vector3, Vector3, float, Vector3> Shake(Vector3 strength, int vibrato, float duration, bool fadeOut)
            => (start, end, p) =>
            {
                if (p >= 1f) return start;
                float k = (float)Math.Sin(2.0 * Math.PI * vibrato * duration * p) * (fadeOut ? 1f - p : 1f);
                return new Vector3(start.x + strength.x * k, start.y + strength.y * k, start.z + strength.z * k);
            };
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => ShortcutExtensions.Make(target, () => target.alpha, x => target.alpha = x, endValue, duration);

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => ShortcutExtensions.Make(target, () => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
            => DOTween.Add(new TweenerCore<Color>(target, () => target.color, x => target.color = x, endValue, duration, Lerp.Color));

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
            => ShortcutExtensions.Make(target, () => target.fillAmount, x => target.fillAmount = x, endValue, duration);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
            => ShortcutExtensions.Make(target, () => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration);

        public static Tweener DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration)
            => ShortcutExtensions.Make(target, () => target.anchoredPosition3D, x => target.anchoredPosition3D = x, endValue, duration);

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration)
            => ShortcutExtensions.Make(target, () => target.verticalNormalizedPosition, x => target.verticalNormalizedPosition = x, endValue, duration);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            // A null tween throws here; DOTween's settings methods return a null tween unchanged.
            t.delay = delay;
            return t;
        }

        /// <summary>Accepted and ignored: every tween here moves linearly.</summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween => t;

        /// <summary>
        /// The loop type is reset to Restart, where DOTween's one-argument SetLoops keeps the type
        /// already set.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween => t.SetLoops(loops, LoopType.Restart);

        /// <summary>-1 loops for ever; Incremental plays as Restart.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            // The count is stored as given; DOTween turns 0 into 1 and anything below -1 into -1.
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        /// <summary>Sets the target to the given value at once and tweens back to where it was.</summary>
        public static T From<T>(this T t) where T : Tweener
        {
            t.MakeFrom();
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Insert(s.duration, t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s.Insert(s.LastAt, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.AddInterval(interval);
            return s;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>A null tween is let go, as DOTween only logs it.</summary>
        public static void Kill(this Tween t, bool complete = false) => t?.DoKill(complete);
    }
}
