// Stand-in for DOTween (DG.Tweening): the DO* shortcuts the game calls; each tween's target is its receiver.
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// DOTween's optional snapping argument is absent from these shortcuts, so moved values are
        /// never rounded to whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) => DOTween.Make(() => t.position, v => t.position = v, endValue, duration, t);
        public static Tweener DOMoveY(this Transform t, float endValue, float duration)
            => DOTween.Make(() => t.position.y, y => { var p = t.position; p.y = y; t.position = p; }, endValue, duration, t);
        public static Tweener DOMoveZ(this Transform t, float endValue, float duration)
            => DOTween.Make(() => t.position.z, z => { var p = t.position; p.z = z; t.position = p; }, endValue, duration, t);
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration) => DOTween.Make(() => t.localPosition, v => t.localPosition = v, endValue, duration, t);
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration) => DOTween.Make(() => t.localPosition.y, y => t.localPosition.y = y, endValue, duration, t);
        public static Tweener DOScale(this Transform t, float endValue, float duration) => DOTween.Make(() => t.localScale, v => t.localScale = v, Vector3.one * endValue, duration, t);

        // Fast takes the shortest way to the target; FastBeyond360 turns through the Euler angles, full turns included.
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => mode == RotateMode.FastBeyond360
                ? DOTween.Make(() => t.eulerAngles, v => t.eulerAngles = v, endValue, duration, t)
                : t.DORotateQuaternion(Quaternion.Euler(endValue), duration);
        /// <summary>
        /// Takes no RotateMode, unlike DOTween's DOLocalRotate. It always turns the shortest way
        /// through a quaternion, as RotateMode.Fast does, so full turns are never made.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration) => t.DOLocalRotateQuaternion(Quaternion.Euler(endValue), duration);
        public static Tweener DORotateQuaternion(this Transform t, Quaternion endValue, float duration) => DOTween.Make(() => t.rotation, q => t.rotation = q, endValue, duration, t);
        public static Tweener DOLocalRotateQuaternion(this Transform t, Quaternion endValue, float duration) => DOTween.Make(() => t.localRotation, q => t.localRotation = q, endValue, duration, t);

        // Turns to face the point: the goal is fixed when the tween starts, or (dynamic) follows the transform's position.
        public static Tweener DOLookAt(this Transform t, Vector3 towards, float duration) => LookAt(t, towards, duration, false);
        public static Tweener DODynamicLookAt(this Transform t, Vector3 towards, float duration) => LookAt(t, towards, duration, true);
        static Tweener LookAt(Transform t, Vector3 towards, float duration, bool dynamic)
        {
            var tw = DOTween.Make(() => t.rotation, q => t.rotation = q, Quaternion.identity, duration, t);
            tw.endAt = () => Quaternion.LookRotation(towards - t.position);
            tw.dynamic = dynamic;
            return tw;
        }

        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration) => DOTween.Make(() => t.anchoredPosition, v => t.anchoredPosition = v, endValue, duration, t);
        public static Tweener DOSizeDelta(this RectTransform t, Vector2 endValue, float duration) => DOTween.Make(() => t.sizeDelta, v => t.sizeDelta = v, endValue, duration, t);
        public static Tweener DOFloat(this Material m, float endValue, string property, float duration)
            => DOTween.Make(() => m.GetFloat(property), v => m.SetFloat(property, v), endValue, duration, m);
        public static Tweener DOColor(this SpriteRenderer r, Color endValue, float duration) => DOTween.Make(() => r.color, c => r.color = c, endValue, duration, r);
        public static Tweener DOColor(this Graphic g, Color endValue, float duration) => DOTween.Make(() => g.color, c => g.color = c, endValue, duration, g);
        public static Tweener DOFade(this CanvasGroup g, float endValue, float duration) => DOTween.Make(() => g.alpha, a => g.alpha = a, endValue, duration, g);
        public static Tweener DOIntensity(this Light l, float endValue, float duration) => DOTween.Make(() => l.intensity, v => l.intensity = v, endValue, duration, l);
        public static Tweener DOOrthoSize(this Camera c, float endValue, float duration) => DOTween.Make(() => c.orthographicSize, v => c.orthographicSize = v, endValue, duration, c);
        public static Tweener DOSetFloat(this AudioMixer m, string floatName, float endValue, float duration)
            => DOTween.Make(() => { m.GetFloat(floatName, out var v); return v; }, v => m.SetFloat(floatName, v), endValue, duration, m);
    }
}
