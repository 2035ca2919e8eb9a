// Stand-in for the phone's side of the engine: one instance, made for a screen size, registers itself
// and ScreenFit in IoC, runs one frame at a time (60 a second) and takes one finger's touches in
// screen pixels (origin top left). Used by examples/Host and the tests.
using System.Collections.Generic;
using System.Drawing;
using TK421;

namespace Millipede.Core
{
    public class Engine
    {
        readonly List<TouchArea> areas = new List<TouchArea>();
        List<TouchArea> takers = new List<TouchArea>();

        public Engine(int width, int height)
        {
            Graphics = new GraphicsEngine(width, height);
            Audio = new AudioEngine();
            Resources = new ResourceLoader(Audio);
            Coroutines = new CoroutineManager();
            IoC.Register(this);
            IoC.Register(new ScreenFit(Graphics.Screen.LogicalSize));
        }

        public GraphicsEngine Graphics { get; private set; }
        public AudioEngine Audio { get; private set; }
        public ResourceLoader Resources { get; private set; }
        public CoroutineManager Coroutines { get; private set; }

        internal void Register(TouchArea area)
        {
            areas.Add(area);
        }

        internal void Unregister(TouchArea area)
        {
            areas.Remove(area);
        }

        // Updates the root node, then moves every playing clip on stage on by a frame.
        public void Frame(AppNode root)
        {
            root.Update();
            var clips = new List<AnimatedDisplayObject>();
            collectPlaying(Graphics.Stage, clips);
            foreach (var clip in clips)
                clip.Advance();
        }

        static void collectPlaying(DisplayObject displayObject, List<AnimatedDisplayObject> clips)
        {
            var clip = displayObject as AnimatedDisplayObject;
            if (clip != null && clip.Playing)
                clips.Add(clip);
            foreach (var child in displayObject.Children)
                collectPlaying(child, clips);
        }

        public void TouchDown(float x, float y)
        {
            var global = toGlobal(x, y);
            var holding = areas.FindAll(area => area.Holds(global, Graphics.Stage));
            takers = holding.FindAll(area => !area.Yields(holding));
            foreach (var area in takers.ToArray())
            {
                if (areas.Contains(area))
                    area.Down(global);
            }
        }

        public void TouchMove(float x, float y)
        {
            var global = toGlobal(x, y);
            foreach (var area in takers.ToArray())
            {
                if (areas.Contains(area))
                    area.Move(global);
            }
        }

        public void TouchUp(float x, float y)
        {
            var global = toGlobal(x, y);
            var released = takers;
            takers = new List<TouchArea>();
            foreach (var area in released)
            {
                if (areas.Contains(area))
                    area.Up(global);
            }
        }

        PointF toGlobal(float x, float y)
        {
            return new PointF(x - Graphics.Screen.Width / 2f, y - Graphics.Screen.Height / 2f);
        }
    }
}
