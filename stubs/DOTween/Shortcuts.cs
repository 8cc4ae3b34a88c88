// Replaces DOTween (DG.Tweening): the shortcut methods the game calls on Transform, RectTransform and
// UI graphics. Each remembers its target for DOKill and DOTween.IsTweening.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Extension methods build tweens that read a start value from a Transform, RectTransform or
    /// Graphic when the tween starts and write eased values back to it. Unlike DOTween, every
    /// snapping flag here is ignored, so values are never rounded to whole numbers.
    /// </summary>
    public static class Shortcuts
    {
        internal static Tweener Make<T>(object target, Func<T> get, Action<T> set, T end, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T, T> sub)
        {
            var tw = new Tweener { target = target, duration = duration };
            T start = default, to = default, change = default;
            tw.startup = () =>
            {
                start = get();
                to = tw.relative ? add(start, end) : end;
                change = sub(to, start);
            };
            tw.apply = (e, loop) =>
            {
                var from = start;
                for (int i = 0; i < loop; i++) from = add(from, change);
                set(lerp(from, add(from, change), e));
            };
            return tw;
        }

        static Tweener Vec3(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration) =>
            Make(target, get, set, end, duration, Vector3.Lerp, (a, b) => a + b, (a, b) => a - b);
        static Tweener Float(object target, Func<float> get, Action<float> set, float end, float duration) =>
            Make(target, get, set, end, duration, (a, b, e) => a + (b - a) * e, (a, b) => a + b, (a, b) => a - b);

        // an offset over time that ends where it started (punches, shakes)
        static Tweener Wobble(object target, Func<Vector3> get, Action<Vector3> set, float duration, Func<float, Vector3> offset)
        {
            var tw = new Tweener { target = target, duration = duration };
            Vector3 start = default;
            tw.startup = () => start = get();
            tw.apply = (e, loop) => set(e >= 1f ? start : start + offset(e));
            return tw;
        }

        static Vector3 With(Vector3 v, float? x = null, float? y = null, float? z = null) => new Vector3(x ?? v.x, y ?? v.y, z ?? v.z);

        public static Tweener DOScale(this Transform t, float end, float duration) => DOScale(t, new Vector3(end, end, end), duration);
        public static Tweener DOScale(this Transform t, Vector3 end, float duration) =>
            Vec3(t, () => t.localScale, v => t.localScale = v, end, duration);
        public static Tweener DOScaleX(this Transform t, float end, float duration) =>
            Float(t, () => t.localScale.x, v => t.localScale = With(t.localScale, x: v), end, duration);
        public static Tweener DOScaleY(this Transform t, float end, float duration) =>
            Float(t, () => t.localScale.y, v => t.localScale = With(t.localScale, y: v), end, duration);
        public static Tweener DOMoveY(this Transform t, float end, float duration, bool snapping = false) =>
            Float(t, () => t.position.y, v => t.position = With(t.position, y: v), end, duration);
        public static Tweener DOLocalMoveX(this Transform t, float end, float duration, bool snapping = false) =>
            Float(t, () => t.localPosition.x, v => t.localPosition = With(t.localPosition, x: v), end, duration);
        public static Tweener DOLocalMoveY(this Transform t, float end, float duration, bool snapping = false) =>
            Float(t, () => t.localPosition.y, v => t.localPosition = With(t.localPosition, y: v), end, duration);

        /// <summary>
        /// With RotateMode.Fast the Euler angles are lerped one component at a time, so a turn from
        /// 350 to 10 degrees goes through 340 degrees, where DOTween takes the shortest way of 20
        /// degrees.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast) =>
            Vec3(t, () => t.localEulerAngles, v => t.localEulerAngles = v, end, duration).SetRelative(mode == RotateMode.LocalAxisAdd);
        public static Tweener DORotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast) =>
            Vec3(t, () => t.eulerAngles, v => t.eulerAngles = v, end, duration)
                .SetRelative(mode == RotateMode.LocalAxisAdd || mode == RotateMode.WorldAxisAdd);

        /// <summary>
        /// elasticity is not read here, unlike DOTween, where it sets how far the punch swings back
        /// past the start.
        /// </summary>
        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            Wobble(t, () => t.localScale, v => t.localScale = v, duration, e => punch * ((1f - e) * Mathf.Sin(e * Mathf.PI * Math.Max(1, vibrato))));
        public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false) =>
            Wobble(t, () => t.localPosition, v => t.localPosition = v, duration, e => punch * ((1f - e) * Mathf.Sin(e * Mathf.PI * Math.Max(1, vibrato))));
        /// <summary>
        /// randomness and fadeOut are not read, so the offset always shrinks to zero with (1 - e),
        /// where DOTween keeps full strength when fadeOut is false.
        /// </summary>
        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) =>
            Wobble(t, () => t.localPosition, v => t.localPosition = v, duration,
                e => new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0) * (strength * (1f - e)));

        // through the way points in turn, from where it stands, each stretch for its share of the length
        public static Tweener DOLocalPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            // pathType, pathMode, resolution and gizmoColor are not read, so a CatmullRom path
            // still runs in straight lines between the points, where DOTween curves through them.
            var tw = new Tweener { target = t, duration = duration };
            Vector3[] points = null;
            tw.startup = () => { points = new Vector3[path.Length + 1]; points[0] = t.localPosition; path.CopyTo(points, 1); };
            tw.apply = (e, loop) =>
            {
                float total = 0f;
                for (int i = 1; i < points.Length; i++) total += (points[i] - points[i - 1]).magnitude;
                float d = e * total;
                for (int i = 1; i < points.Length; i++)
                {
                    float len = (points[i] - points[i - 1]).magnitude;
                    if (d <= len || i == points.Length - 1) { t.localPosition = Vector3.Lerp(points[i - 1], points[i], len > 0 ? Math.Min(1f, d / len) : 1f); return; }
                    d -= len;
                }
            };
            return tw;
        }

        public static Tweener DOAnchorPos(this RectTransform t, Vector2 end, float duration, bool snapping = false) =>
            Make(t, () => t.anchoredPosition, v => t.anchoredPosition = v, end, duration, (a, b, e) => a + (b - a) * e, (a, b) => a + b, (a, b) => a - b);
        public static Tweener DOAnchorPosX(this RectTransform t, float end, float duration, bool snapping = false) =>
            Float(t, () => t.anchoredPosition.x, v => t.anchoredPosition = new Vector2(v, t.anchoredPosition.y), end, duration);
        public static Tweener DOAnchorPosY(this RectTransform t, float end, float duration, bool snapping = false) =>
            Float(t, () => t.anchoredPosition.y, v => t.anchoredPosition = new Vector2(t.anchoredPosition.x, v), end, duration);

        public static Tweener DOFade(this Graphic g, float end, float duration) =>
            Float(g, () => g.color.a, v => { var c = g.color; c.a = v; g.color = c; }, end, duration);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
