// Stand-in for TK421's animated clip. A label lasts the frames its placeholder library gives it (else
// DefaultLabelFrames); the engine advances every playing clip on stage once a frame. Each label played
// is printed as "clip <name> <label>", in place of the animation that would be drawn.
using System;
using System.Collections.Generic;
using Millipede.Core;

namespace TK421
{
    public class AnimatedDisplayObject : DisplayObject
    {
        public const int DefaultLabelFrames = 30;

        readonly Dictionary<string, int[]> labels = new Dictionary<string, int[]>();
        readonly List<Tuple<string, int, float>> sounds = new List<Tuple<string, int, float>>();
        int frame = 1, firstFrame = 1, lastFrame = 1, loops;
        bool mapped;
        Action<AnimatedDisplayObject> onEnd;

        public AnimatedDisplayObject(int totalFrames = 1)
        {
            TotalFrames = Math.Max(1, totalFrames);
            CurrentLabel = string.Empty;
        }

        public string CurrentLabel { get; private set; }
        public int TotalFrames { get; private set; }
        internal bool Playing { get; private set; }

        // A label from the library: its first frame and its length.
        internal void AddLabel(string label, int start, int length)
        {
            labels[label] = new[] { start, length };
            TotalFrames = Math.Max(TotalFrames, start + length - 1);
        }

        public void GotoAndPlay(string label, int loops = 0, Action<AnimatedDisplayObject> onEnd = null)
        {
            Console.WriteLine("clip {0} {1}", Name, label);
            CurrentLabel = label;
            int[] range;
            mapped = labels.TryGetValue(label, out range);
            if (!mapped)
                range = new[] { 1, DefaultLabelFrames };
            start(range[0], range[0] + range[1] - 1, loops, onEnd);
        }

        public void Play(int loops, Action<AnimatedDisplayObject> onEnd)
        {
            Console.WriteLine("clip {0}", Name);
            mapped = true;
            start(1, TotalFrames, loops, onEnd);
        }

        public void GotoAndStop(string label)
        {
            int[] range;
            CurrentLabel = label;
            frame = labels.TryGetValue(label, out range) ? range[0] : 1;
            Playing = false;
        }

        public void GotoAndStop(int frame)
        {
            this.frame = Math.Max(1, Math.Min(frame, TotalFrames));
            Playing = false;
        }

        public void StopAll()
        {
            Playing = false;
            foreach (var child in Children)
            {
                var clip = child as AnimatedDisplayObject;
                if (clip != null)
                    clip.StopAll();
            }
        }

        public void AddSFX(string id, int frame, float volume, bool loop)
        {
            sounds.Add(Tuple.Create(id, frame, volume));
        }

        void start(int first, int last, int loops, Action<AnimatedDisplayObject> onEnd)
        {
            firstFrame = frame = first;
            lastFrame = last;
            this.loops = loops;
            this.onEnd = onEnd;
            Playing = true;
        }

        internal void Advance()
        {
            if (!Playing)
                return;
            frame++;
            if (mapped)
            {
                foreach (var sound in sounds)
                {
                    if (sound.Item2 == frame)
                        IoC.Resolve<Engine>().Audio.Play(sound.Item1, sound.Item3);
                }
            }
            if (frame <= lastFrame)
                return;
            if (loops != 0)
            {
                if (loops > 0)
                    loops--;
                frame = firstFrame;
                return;
            }
            Playing = false;
            var ended = onEnd;
            onEnd = null;
            if (ended != null)
                ended(this);
        }
    }
}
