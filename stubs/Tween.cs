// Stand-in for Millipede.Core's tweens: each named public float property or field of the target
// (matched ignoring case) moves from its value when the tween starts to the given one over the easing's
// frames, after a delay, then the completion runs. Every RepeatMode plays once.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Millipede.Core
{
    public enum RepeatMode { None, NoRepeat, NormalRepeatMode }

    public class Easing
    {
        public Easing(int frames, Func<float, float> function)
        {
            Frames = frames;
            Function = function;
        }

        public int Frames { get; private set; }
        public Func<float, float> Function { get; private set; }
    }

    public static class EasingFuncs
    {
        public static Easing Linear(int frames) { return new Easing(frames, t => t); }
        public static Easing SinEaseIn(int frames) { return new Easing(frames, t => 1 - (float)Math.Cos(t * Math.PI / 2)); }
        public static Easing SinEaseOut(int frames) { return new Easing(frames, t => (float)Math.Sin(t * Math.PI / 2)); }
        public static Easing SinEaseInOut(int frames) { return new Easing(frames, t => (1 - (float)Math.Cos(t * Math.PI)) / 2); }
        public static Easing CircEaseOut(int frames) { return new Easing(frames, t => (float)Math.Sqrt(1 - (t - 1) * (t - 1))); }
        public static Easing BounceEaseOut(int frames) { return new Easing(frames, bounce); }
        // Out to the value and back again.
        public static Easing Parabola(int frames) { return new Easing(frames, t => 4 * t * (1 - t)); }

        public static Easing BackEaseOut(int frames)
        {
            const float s = 1.70158f;
            return new Easing(frames, t => 1 + (s + 1) * (t - 1) * (t - 1) * (t - 1) + s * (t - 1) * (t - 1));
        }

        // Bounces past the value instead of short of it.
        public static Easing BouncePastEaseOut(int frames)
        {
            return new Easing(frames, t => t < 1 / 2.75f ? bounce(t) : 2 - bounce(t));
        }

        static float bounce(float t)
        {
            if (t < 1 / 2.75f)
                return 7.5625f * t * t;
            if (t < 2 / 2.75f)
                return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
            if (t < 2.5f / 2.75f)
                return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
            return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
        }
    }

    public class Tween
    {
        readonly object target;
        readonly List<Tuple<MemberInfo, float>> ends = new List<Tuple<MemberInfo, float>>();
        readonly Easing easing;
        readonly Action onStart, onUpdate, onComplete;
        float[] starts;
        int delay, frame;

        internal Tween(object target, object properties, Easing easing, int delay, Action onStart, Action onUpdate, Action onComplete)
        {
            this.target = target;
            this.easing = easing;
            this.delay = delay;
            this.onStart = onStart;
            this.onUpdate = onUpdate;
            this.onComplete = onComplete;
            foreach (var property in properties.GetType().GetProperties())
            {
                var member = find(target.GetType(), property.Name);
                if (member != null)
                    ends.Add(Tuple.Create(member, Convert.ToSingle(property.GetValue(properties))));
            }
        }

        internal bool Finished { get; private set; }

        internal void Cancel()
        {
            Finished = true;
        }

        public void Complete()
        {
            if (Finished)
                return;
            begin();
            apply(easing.Function(1));
            Finished = true;
        }

        internal void Step()
        {
            if (Finished)
                return;
            if (delay-- > 0)
                return;
            if (starts == null)
            {
                begin();
                if (onStart != null)
                    onStart();
            }
            frame++;
            var t = easing.Frames <= 0 ? 1 : Math.Min(1f, (float)frame / easing.Frames);
            apply(easing.Function(t));
            if (onUpdate != null)
                onUpdate();
            if (t >= 1 && !Finished)
            {
                Finished = true;
                if (onComplete != null)
                    onComplete();
            }
        }

        void begin()
        {
            if (starts != null)
                return;
            starts = new float[ends.Count];
            for (var i = 0; i < ends.Count; i++)
                starts[i] = get(ends[i].Item1);
        }

        void apply(float progress)
        {
            for (var i = 0; i < ends.Count; i++)
                set(ends[i].Item1, starts[i] + (ends[i].Item2 - starts[i]) * progress);
        }

        float get(MemberInfo member)
        {
            var property = member as PropertyInfo;
            return (float)(property != null ? property.GetValue(target) : ((FieldInfo)member).GetValue(target));
        }

        void set(MemberInfo member, float value)
        {
            var property = member as PropertyInfo;
            if (property != null)
                property.SetValue(target, value);
            else
                ((FieldInfo)member).SetValue(target, value);
        }

        static MemberInfo find(Type type, string name)
        {
            foreach (var member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!string.Equals(member.Name, name, StringComparison.OrdinalIgnoreCase))
                    continue;
                var property = member as PropertyInfo;
                if (property != null && property.PropertyType == typeof(float) && property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                    return property;
                var field = member as FieldInfo;
                if (field != null && field.FieldType == typeof(float))
                    return field;
            }
            return null;
        }
    }

    public class TweenManager
    {
        readonly List<Tween> tweens = new List<Tween>();

        internal Tween Add(Tween tween)
        {
            tweens.Add(tween);
            return tween;
        }

        public void CancelTween(Tween tween, bool flag = true)
        {
            if (tween == null)
                return;
            tween.Cancel();
            tweens.Remove(tween);
        }

        public void CancelAll()
        {
            foreach (var tween in tweens)
                tween.Cancel();
            tweens.Clear();
        }

        internal void Update()
        {
            foreach (var tween in tweens.ToArray())
                tween.Step();
            tweens.RemoveAll(tween => tween.Finished);
        }
    }
}
