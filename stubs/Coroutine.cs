// Stand-in for Millipede.Core's coroutines and Dispatch: stepped once a frame by the node that holds them.
using System;
using System.Collections.Generic;

namespace Millipede.Core
{
    public interface IYield
    {
        // Called once a frame while the coroutine waits; true when it may go on.
        bool Ready();
    }

    public class YieldCondition : IYield
    {
        public delegate bool YieldComplete();

        readonly YieldComplete condition;

        public YieldCondition(YieldComplete condition)
        {
            this.condition = condition;
        }

        public bool Ready()
        {
            return condition();
        }
    }

    class YieldFrames : IYield
    {
        int frames;

        public YieldFrames(int frames)
        {
            this.frames = frames;
        }

        public bool Ready()
        {
            return --frames <= 0;
        }
    }

    class YieldTweenEnd : IYield
    {
        readonly Tween tween;

        public YieldTweenEnd(Tween tween)
        {
            this.tween = tween;
        }

        public bool Ready()
        {
            return tween == null || tween.Finished;
        }
    }

    public class Coroutine
    {
        readonly IEnumerator<IYield> routine;
        IYield waiting;

        internal Coroutine(IEnumerator<IYield> routine)
        {
            this.routine = routine;
        }

        internal bool Finished { get; private set; }

        public static IYield YieldForFrames(int frames)
        {
            return new YieldFrames(frames);
        }

        public static IYield YieldForSeconds(double seconds)
        {
            return new YieldFrames((int)(seconds * 60));
        }

        public static IYield YieldCondition(Millipede.Core.YieldCondition.YieldComplete condition)
        {
            return new Millipede.Core.YieldCondition(condition);
        }

        public static IYield YieldTween(Tween tween)
        {
            return new YieldTweenEnd(tween);
        }

        internal void Stop()
        {
            Finished = true;
        }

        internal void Step()
        {
            if (Finished || (waiting != null && !waiting.Ready()))
                return;
            if (routine.MoveNext())
                waiting = routine.Current;
            else
                Finished = true;
        }
    }

    public class CoroutineManager
    {
        public void RemoveCoroutine(Coroutine coroutine, bool force)
        {
            if (coroutine != null)
                coroutine.Stop();
        }
    }

    public class Dispatch
    {
        readonly List<Tuple<Action, string>> actions = new List<Tuple<Action, string>>();
        readonly List<int> counts = new List<int>();
        int cleared;

        public void InFrames(int count, Action delegateAction, string name = null)
        {
            actions.Add(Tuple.Create(delegateAction, name));
            counts.Add(count);
        }

        public void Remove(string name)
        {
            for (var i = actions.Count - 1; i >= 0; i--)
            {
                if (actions[i].Item2 == name)
                {
                    actions.RemoveAt(i);
                    counts.RemoveAt(i);
                }
            }
        }

        internal void Clear()
        {
            cleared++;
            actions.Clear();
            counts.Clear();
        }

        internal void Update()
        {
            var due = new List<Action>();
            for (var i = actions.Count - 1; i >= 0; i--)
            {
                if (--counts[i] <= 0)
                {
                    due.Insert(0, actions[i].Item1);
                    actions.RemoveAt(i);
                    counts.RemoveAt(i);
                }
            }
            var generation = cleared;
            foreach (var action in due)
            {
                if (generation == cleared)
                    action();
            }
        }
    }
}
