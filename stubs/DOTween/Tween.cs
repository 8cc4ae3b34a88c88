// Replaces DOTween (DG.Tweening): a small tween engine advanced each frame by the engine stand-in's
// player loop. Delays, OnStart once, eased values, loops (Restart, Yoyo, Incremental), relative ends
// taken when the tween starts, OnComplete then OnKill, Pause/Play, Restart, Kill, sequences.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DG.Tweening.Core
{
    /// <summary>
    /// A per-frame tween engine: the manager updates each tween that is not in a sequence, and each
    /// one waits out its delay, starts, eases and loops its value, then ends with OnComplete and
    /// Kill, while a sequence drives its children by time. Only nine of DOTween's eases exist, and
    /// they have no overshoot or period settings.
    /// </summary>
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum Ease { Linear, OutQuad, InCubic, OutCubic, InOutCubic, OutQuint, InBack, OutBack, InOutBack }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum PathType { Linear, CatmullRom }
    public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }

    public abstract class Tween
    {
        internal object target;
        internal float delay, duration, delayElapsed, elapsed;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool relative, started, playing = true, killed, sequenced;
        internal TweenCallback onStart, onUpdate, onStepComplete, onComplete, onKill, onPause, onPlay;

        protected Tween() => TweenManager.Add(this);

        /// <summary>Takes the start (and a relative end) when the tween starts, after its delay.</summary>
        internal abstract void Startup();
        /// <summary>Sets the value at eased position e of loop number loop.</summary>
        internal abstract void Apply(float e, int loop);

        internal float Position(float raw, int loop)
        {
            if (loopType == LoopType.Yoyo && loop % 2 == 1) raw = 1f - raw;
            return Easing.Evaluate(ease, raw);
        }
        int LoopIndex => loopType == LoopType.Incremental ? completedLoops : 0;

        internal void Update(float dt)
        {
            if (!started)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return;
                dt = delayElapsed - delay;
                started = true;
                Startup();
                onStart?.Invoke();
                onPlay?.Invoke();
                if (killed) return;
            }
            elapsed += dt;
            while (duration <= 0f || elapsed >= duration)
            {
                Apply(Position(1f, completedLoops), LoopIndex);
                completedLoops++;
                elapsed = duration <= 0f ? 0f : elapsed - duration;
                onUpdate?.Invoke();
                onStepComplete?.Invoke();
                if (killed) return;
                if (loops >= 0 && completedLoops >= loops)
                {
                    onComplete?.Invoke();
                    Kill();
                    return;
                }
                if (duration <= 0f || !playing) return;
            }
            Apply(Position(elapsed / duration, completedLoops), LoopIndex);
            onUpdate?.Invoke();
        }

        internal void Kill()
        {
            if (killed) return;
            killed = true;
            TweenManager.Remove(this);
            onKill?.Invoke();
        }
    }

    public sealed class Tweener : Tween
    {
        internal Action startup;
        internal Action<float, int> apply;
        internal override void Startup() => startup?.Invoke();
        internal override void Apply(float e, int loop) => apply?.Invoke(e, loop);
    }

    public sealed class Sequence : Tween
    {
        readonly List<(Tween tween, float at)> children = new List<(Tween, float)>();
        float lastAt;
        internal Sequence() { }

        static float Length(Tween t) => t.delay + t.duration * Math.Max(1, t.loops);
        internal Sequence Add(Tween t, bool join)
        {
            if (t == null) return this;
            t.sequenced = true;
            TweenManager.Remove(t);
            if (!join) lastAt = duration;
            children.Add((t, lastAt));
            duration = Math.Max(duration, lastAt + Length(t));
            return this;
        }

        internal override void Startup() { }
        internal override void Apply(float e, int loop)
        {
            float now = e * duration;
            foreach (var (t, at) in children)
            {
                float local = now - at - t.delay;
                if (local < 0f && !t.started) continue;
                if (!t.started) { t.started = true; t.Startup(); t.onStart?.Invoke(); }
                float span = Math.Max(t.duration, 1e-6f);
                local = Math.Clamp(local, 0f, span * Math.Max(1, t.loops));
                int l = Math.Min((int)(local / span), Math.Max(1, t.loops) - 1);
                // Children of a sequence get only Startup, OnStart and Apply here, so their
                // OnUpdate and OnComplete never run, where DOTween calls the callbacks of nested
                // tweens.
                t.Apply(t.Position(Math.Min(1f, (local - l * span) / span), l), t.loopType == LoopType.Incremental ? l : 0);
            }
        }

        internal void KillChildren()
        {
            foreach (var (t, _) in children) { t.killed = true; t.onKill?.Invoke(); }
        }
    }

    static class TweenManager
    {
        static readonly List<Tween> active = new List<Tween>();
        static TweenManager()
        {
            UnityEngine.PlayerLoop.onTweenUpdate += Update;
            UnityEngine.PlayerLoop.onReset += () => active.Clear();
        }
        internal static void Add(Tween t) => active.Add(t);
        internal static void Remove(Tween t) => active.Remove(t);
        internal static IEnumerable<Tween> Active => active;

        static void Update(float dt)
        {
            foreach (var t in active.ToArray())
            {
                if (t.killed || t.sequenced) continue;
                if (t.target is UnityEngine.Object o && o == null) { t.Kill(); continue; }
                if (!t.playing) continue;
                try { t.Update(dt); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); t.Kill(); }
            }
        }
    }

    static class Easing
    {
        const float s = 1.70158f, s2 = s * 1.525f;
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { var u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f + 4f * (t - 1f) * (t - 1f) * (t - 1f);
                case Ease.OutQuint: { var u = t - 1f; return u * u * u * u * u + 1f; }
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: { var u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
                case Ease.InOutBack:
                    {
                        var u = t * 2f;
                        if (u < 1f) return 0.5f * (u * u * ((s2 + 1f) * u - s2));
                        u -= 2f;
                        return 0.5f * (u * u * ((s2 + 1f) * u + s2) + 2f);
                    }
                default: return t;
            }
        }
    }

    public static class DOTween
    {
        public static Tweener To(Core.DOGetter<float> getter, Core.DOSetter<float> setter, float endValue, float duration) =>
            Shortcuts.Make(null, () => getter(), v => setter(v), endValue, duration, (a, b, e) => a + (b - a) * e, (a, b) => a + b, (a, b) => a - b);
        public static Tweener To(Core.DOGetter<int> getter, Core.DOSetter<int> setter, int endValue, float duration) =>
            Shortcuts.Make<float>(null, () => getter(), v => setter((int)Math.Round(v)), endValue, duration, (a, b, e) => a + (b - a) * e, (a, b) => a + b, (a, b) => a - b);
        public static Sequence Sequence() => new Sequence();
        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false) =>
            TweenManager.Active.Any(t => !t.killed && t.target == targetOrId && (!alsoCheckIfIsPlaying || t.playing));
        internal static int Kill(object target, bool complete)
        {
            var list = TweenManager.Active.Where(t => t.target == target).ToList();
            foreach (var t in list) t.Kill(complete);
            return list.Count;
        }
    }

    /// <summary>
    /// DelayedCall does not read ignoreTimeScale, where DOTween uses it to run the call on unscaled
    /// time.
    /// </summary>
    public static class DOVirtual
    {
        /// <summary>Calls back after the delay, and again after each further delay when looped.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) =>
            new Tweener { duration = delay, ease = Ease.Linear, onStepComplete = callback };
    }

    // settings and control, as DOTween's: extension methods that do nothing on a null tween
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null) t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (t != null) { t.loops = loops; t.loopType = loopType; }
            return t;
        }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { if (t != null) t.relative = isRelative; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onKill = action; return t; }
        public static T OnPause<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onPause = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onPlay = action; return t; }
        public static Sequence Append(this Sequence s, Tween t) => s?.Add(t, false);
        public static Sequence Join(this Sequence s, Tween t) => s?.Add(t, true);

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed) return;
            if (complete)
            {
                if (!t.started) { t.started = true; t.Startup(); }
                // The value is set with loop index 0, so an Incremental tween completes at the end
                // of its first loop, unlike DOTween, which completes at the end of its last. For
                // example, from 0 with an end of 10 and 3 loops, the tween ends at 10 here and at
                // 30 in DOTween.
                t.Apply(t.Position(1f, Math.Max(0, t.loops - 1)), 0);
                t.onComplete?.Invoke();
            }
            if (t is Sequence s) s.KillChildren();
            t.Kill();
        }
        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && !t.killed && t.playing) { t.playing = false; t.onPause?.Invoke(); }
            return t;
        }
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && !t.killed && !t.playing) { t.playing = true; if (t.started) t.onPlay?.Invoke(); }
            return t;
        }
        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (t == null || t.killed) return;
            if (t.started) t.Apply(t.Position(0f, 0), 0);
            t.elapsed = 0; t.completedLoops = 0;
            if (includeDelay) t.delayElapsed = 0;
            bool resumed = !t.playing;
            t.playing = true;
            if (resumed && t.started) t.onPlay?.Invoke();
        }
        public static bool IsPlaying(this Tween t) => t != null && !t.killed && t.playing;
    }
}
