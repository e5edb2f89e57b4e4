// Stand-in for DOTween (DG.Tweening): plain tweens driven by the frame loop. A tween starts on the
// tween update after it was made, takes its start value then, and moves it to the end value over its
// duration with an out-quad ease; a sequence runs its children and callbacks on a linear timeline.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal UnityEngine.Object target;
        internal float duration, elapsed;
        internal bool started, killed, completed;
        internal TweenCallback onComplete;

        internal Tween(UnityEngine.Object target, float duration)
        {
            this.target = target;
            this.duration = duration > 0f ? duration : 0f;
            TweenRunner.Add(this);
        }

        /// <summary>Stops the tween where it is; OnComplete is not called.</summary>
        public void Kill()
        {
            // DOTween's Kill takes an optional complete flag that can first jump the tween to its
            // end and fire OnComplete. This stub has no such flag, so a kill always leaves the
            // target where it is, with no callback.
            killed = true;
            TweenRunner.Remove(this);
        }

        internal bool TargetGone { get { return (object)target != null && target == null; } }

        internal abstract void Begin();
        internal abstract void Apply(float time);

        /// <summary>Moves to the given time (clamped to the duration, within a float step of it); true once the end is reached.</summary>
        internal bool Goto(float time)
        {
            if (!started) { started = true; Begin(); }
            elapsed = time < duration - 1e-5f ? time : duration;
            Apply(elapsed);
            return elapsed >= duration;
        }

        internal void Complete()
        {
            if (completed) return;
            completed = true;
            TweenRunner.Call(onComplete);
        }
    }

    public class Tweener : Tween
    {
        readonly System.Action begin;
        readonly System.Action<float> set;

        internal Tweener(UnityEngine.Object target, float duration, System.Action begin, System.Action<float> set)
            : base(target, duration)
        {
            this.begin = begin;
            this.set = set;
        }

        internal override void Begin() { begin(); }

        internal override void Apply(float time)
        {
            float t = duration > 0f ? time / duration : 1f;
            set(t * (2f - t));   // out-quad
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item { public float at; public Tween tween; public TweenCallback callback; public bool done; }

        readonly List<Item> items = new List<Item>();

        internal Sequence() : base(null, 0f) { }

        public Sequence Append(Tween tween) { return Insert(duration, tween); }

        public Sequence Insert(float atPosition, Tween tween)
        {
            TweenRunner.Remove(tween);
            Add(new Item { at = atPosition, tween = tween });
            if (atPosition + tween.duration > duration) duration = atPosition + tween.duration;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            Add(new Item { at = duration, callback = callback });
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            if (interval > 0f) duration += interval;
            return this;
        }

        void Add(Item item)
        {
            int i = items.Count;
            while (i > 0 && items[i - 1].at > item.at) i--;
            items.Insert(i, item);
        }

        internal override void Begin() { }

        internal override void Apply(float time)
        {
            for (int i = 0; i < items.Count && !killed; i++)
            {
                Item item = items[i];
                if (item.done || item.at > time) continue;
                if (item.callback != null || item.tween == null)
                {
                    item.done = true;
                    TweenRunner.Call(item.callback);
                    continue;
                }
                Tween tween = item.tween;
                if (tween.killed || tween.TargetGone) { item.done = true; continue; }
                if (tween.Goto(time - item.at))
                {
                    item.done = true;
                    tween.Complete();
                }
            }
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence() { return new Sequence(); }
    }

    /// <summary>Runs the playing tweens once per frame, after LateUpdate.</summary>
    internal static class TweenRunner
    {
        static readonly List<Tween> playing = new List<Tween>();

        static TweenRunner()
        {
            // Here tweens move once per frame after LateUpdate. By default DOTween moves them
            // during Update, so in this stub Update and LateUpdate code read the previous frame's
            // tweened values.
            EngineHost.AfterLateUpdate += Update;
            EngineHost.OnReset += () => playing.Clear();
        }

        internal static void Add(Tween tween) { playing.Add(tween); }
        internal static void Remove(Tween tween) { playing.Remove(tween); }

        internal static int KillTarget(UnityEngine.Object target)
        {
            int n = 0;
            foreach (Tween tween in playing.ToArray())
                if ((object)tween.target == (object)target) { tween.Kill(); n++; }
            return n;
        }

        static void Update(float deltaTime)
        {
            foreach (Tween tween in playing.ToArray())
            {
                if (!playing.Contains(tween)) continue;
                if (tween.killed || tween.TargetGone) { playing.Remove(tween); continue; }
                bool end = tween.Goto(tween.elapsed + deltaTime);
                if (tween.killed) continue;
                if (end)
                {
                    playing.Remove(tween);
                    tween.Complete();
                }
            }
        }

        internal static void Call(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (System.Exception e) { Debug.LogError(e); }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }

        /// <summary>Tweens play on their own; this only keeps the call chain.</summary>
        public static T Play<T>(this T tween) where T : Tween { return tween; }
    }

    public static class ShortcutExtensions
    {
        static Tweener To<T>(UnityEngine.Object target, float duration, System.Func<T> get, System.Action<T> set,
                             System.Func<T, T, float, T> lerp, T endValue)
        {
            T from = default(T);
            return new Tweener(target, duration, () => from = get(), e => set(lerp(from, endValue, e)));
        }

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration)
        {
            return To(t, duration, () => t.position, v => t.position = v, Vector3.Lerp, endValue);
        }

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration)
        {
            return To(t, duration, () => t.localPosition, v => t.localPosition = v, Vector3.Lerp, endValue);
        }

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration)
        {
            return To(t, duration, () => t.localPosition.x, x => { Vector3 p = t.localPosition; p.x = x; t.localPosition = p; }, Mathf.Lerp, endValue);
        }

        public static Tweener DOLocalMoveZ(this Transform t, float endValue, float duration)
        {
            return To(t, duration, () => t.localPosition.z, z => { Vector3 p = t.localPosition; p.z = z; t.localPosition = p; }, Mathf.Lerp, endValue);
        }

        public static Tweener DORotateQuaternion(this Transform t, Quaternion endValue, float duration)
        {
            return To(t, duration, () => t.rotation, q => t.rotation = q, Quaternion.Slerp, endValue);
        }

        public static Tweener DOLocalRotateQuaternion(this Transform t, Quaternion endValue, float duration)
        {
            return To(t, duration, () => t.localRotation, q => t.localRotation = q, Quaternion.Slerp, endValue);
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            return To(t, duration, () => t.localScale, v => t.localScale = v, Vector3.Lerp, endValue);
        }

        public static Tweener DOColor(this Material m, Color endValue, float duration)
        {
            return To(m, duration, () => m.color, c => m.color = c, Color.Lerp, endValue);
        }

        public static Tweener DOFloat(this Material m, float endValue, string property, float duration)
        {
            return To(m, duration, () => m.GetFloat(property), f => m.SetFloat(property, f), Mathf.Lerp, endValue);
        }

        /// <summary>Kills the playing tweens of this transform without completing them; returns how many.</summary>
        public static int DOKill(this Transform t) { return TweenRunner.KillTarget(t); }
    }
}
