// Stands in for DOTween (DG.Tweening): a small working tween engine. Live tweens are driven once a frame
// by the engine's frame loop; values change linearly (eases are accepted and ignored), a tween sets its
// end value when its time has passed and then calls OnComplete; a Sequence plays its parts in order.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening
{
    /// <summary>
    /// Tweens start in a static live list, and the first one added hooks Step onto
    /// EngineLoop.FrameUpdate. Step adds the frame time to each tween's elapsed time, and Goto
    /// turns that into a loop number and a progress that it passes to Apply. Insert moves a tween
    /// out of the live list into a Sequence, which then drives it through Goto at the sequence's
    /// time minus the insert offset. A top-level tween leaves the list when it finishes or is
    /// killed, and killing a sequence also deactivates its parts.
    /// </summary>
    public delegate void TweenCallback();

    public enum Ease { OutSine, OutQuad, OutCubic, OutCirc, OutBack }

    public enum LoopType { Restart, Yoyo, Incremental }

    public static class DOTween
    {
        private static readonly List<Tween> _live = new List<Tween>();
        private static bool _hooked;

        public static Sequence Sequence() => Add(new Sequence());

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Add(new TweenerCore<float>(null, getter, setter, endValue, duration, Lerp.Float));

        public static Tweener To(DOGetter<UnityEngine.Vector3> getter, DOSetter<UnityEngine.Vector3> setter, UnityEngine.Vector3 endValue, float duration)
            => Add(new TweenerCore<UnityEngine.Vector3>(null, getter, setter, endValue, duration, Lerp.Vector3));

        /// <summary>Advances every live tween by dt seconds; called once per engine frame.</summary>
        public static void Step(float dt)
        {
            foreach (Tween t in _live.ToArray())
            {
                if (t.active) t.Update(dt);
            }
        }

        internal static T Add<T>(T t) where T : Tween
        {
            if (!_hooked)
            {
                _hooked = true;
                UnityEngine.EngineLoop.FrameUpdate += Step;
            }
            _live.Add(t);
            return t;
        }

        internal static void Remove(Tween t) => _live.Remove(t);

        internal static void Kill(object target, bool complete)
        {
            foreach (Tween t in _live.ToArray())
            {
                if (t.target == target) t.DoKill(complete);
            }
        }
    }

    public abstract class Tween
    {
        internal object target;
        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal TweenCallback onStart;
        internal TweenCallback onComplete;
        internal Sequence parent;
        internal bool active = true;
        internal bool started;
        internal bool completed;
        private float _elapsed;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : delay + duration * loops;

        /// <summary>Captures start values the first time the tween starts.</summary>
        internal abstract void Startup();

        /// <summary>Sets the state at progress p (0..1) of loop number loop.</summary>
        internal abstract void Apply(float p, int loop);

        /// <summary>Puts back the start state, so the tween can play again inside a looping sequence.</summary>
        internal abstract void Rewind();

        internal void Update(float dt)
        {
            // Like DOTween's safe mode: a tween whose target was destroyed is killed quietly.
            if (target is UnityEngine.Object o && o == null)
            {
                Die();
                return;
            }
            _elapsed += dt;
            Goto(_elapsed);
        }

        /// <summary>Moves the tween to time t, counted from its creation (or its place in a sequence).</summary>
        internal void Goto(float t)
        {
            if (!active || completed || t < delay) return;
            if (!started)
            {
                started = true;
                Startup();
                onStart?.Invoke();
            }

            float local = t - delay;
            bool done = loops >= 0 && local >= duration * loops;
            int loop;
            float p;
            if (done)
            {
                loop = loops - 1;
                p = 1f;
            }
            else if (duration <= 0f)
            {
                loop = 0;
                p = 1f;
            }
            else
            {
                loop = (int)(local / duration);
                p = (local - loop * duration) / duration;
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) p = 1f - p;
            Apply(p, loop);

            if (done)
            {
                completed = true;
                onComplete?.Invoke();
                if (parent == null) Die();
            }
        }

        internal void DoKill(bool complete)
        {
            if (!active) return;
            if (complete && loops >= 0) Goto(FullDuration);
            Die();
        }

        internal virtual void Die()
        {
            active = false;
            DOTween.Remove(this);
        }
    }

    public abstract class Tweener : Tween
    {
        internal abstract void MakeFrom();
    }

    /// <summary>A tweener over one value reached through a getter and a setter.</summary>
    internal sealed class TweenerCore<T> : Tweener
    {
        private readonly DOGetter<T> _getter;
        private readonly DOSetter<T> _setter;
        private readonly Func<T, T, float, T> _lerp;
        private T _start;
        private T _end;
        private bool _initialized;

        internal TweenerCore(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.target = target;
            this.duration = duration;
            _getter = getter;
            _setter = setter;
            _end = endValue;
            _lerp = lerp;
        }

        internal override void Startup()
        {
            if (_initialized) return;
            _initialized = true;
            _start = _getter();
        }

        /// <summary>
        /// The loop number is ignored here, so LoopType.Incremental plays like Restart in this
        /// stub. In DOTween, each Incremental loop instead goes on from where the last one ended.
        /// </summary>
        internal override void Apply(float p, int loop) => _setter(_lerp(_start, _end, p));

        internal override void Rewind()
        {
            if (started) _setter(_start);
            started = false;
            completed = false;
        }

        internal override void MakeFrom()
        {
            _initialized = true;
            _start = _end;
            _end = _getter();
            _setter(_start);
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<KeyValuePair<float, Tween>> _items = new List<KeyValuePair<float, Tween>>();
        private float _lastAt;
        private int _loop;

        internal void Insert(float at, Tween t)
        {
            DOTween.Remove(t);
            t.parent = this;
            _items.Add(new KeyValuePair<float, Tween>(at, t));
            _lastAt = at;
            duration = Math.Max(duration, at + t.FullDuration);
        }

        internal void AddInterval(float interval)
        {
            _lastAt = duration;
            duration += interval;
        }

        internal float LastAt => _lastAt;

        internal override void Startup() { }

        internal override void Apply(float p, int loop)
        {
            if (loop != _loop)
            {
                // A new loop: finish the parts of the last one, then put them back in reverse order.
                Drive(duration);
                for (int i = _items.Count - 1; i >= 0; i--) _items[i].Value.Rewind();
                _loop = loop;
            }
            Drive(p * duration);
        }

        private void Drive(float time)
        {
            foreach (KeyValuePair<float, Tween> item in _items)
            {
                if (time >= item.Key) item.Value.Goto(time - item.Key);
            }
        }

        internal override void Rewind()
        {
            for (int i = _items.Count - 1; i >= 0; i--) _items[i].Value.Rewind();
            _loop = 0;
            started = false;
            completed = false;
        }

        internal override void Die()
        {
            base.Die();
            foreach (KeyValuePair<float, Tween> item in _items) item.Value.active = false;
        }
    }

    internal static class Lerp
    {
        internal static float Float(float a, float b, float p) => a + (b - a) * p;

        internal static UnityEngine.Vector3 Vector3(UnityEngine.Vector3 a, UnityEngine.Vector3 b, float p)
            => new UnityEngine.Vector3(Float(a.x, b.x, p), Float(a.y, b.y, p), Float(a.z, b.z, p));

        internal static UnityEngine.Color Color(UnityEngine.Color a, UnityEngine.Color b, float p)
            => new UnityEngine.Color(Float(a.r, b.r, p), Float(a.g, b.g, p), Float(a.b, b.b, p), Float(a.a, b.a, p));

        /// <summary>Euler angles the short way round, as DOTween's default rotate mode.</summary>
        internal static UnityEngine.Vector3 Angles(UnityEngine.Vector3 a, UnityEngine.Vector3 b, float p)
            => new UnityEngine.Vector3(a.x + Delta(a.x, b.x) * p, a.y + Delta(a.y, b.y) * p, a.z + Delta(a.z, b.z) * p);

        private static float Delta(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}
