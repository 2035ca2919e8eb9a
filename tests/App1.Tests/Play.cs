using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using App1.Core;
using Millipede.Core;
using TK421;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App1.Tests
{
    // Drives the game as examples/Host does: the stand-in engine for a 480 x 320 screen, CookingApp,
    // frames and one finger in screen pixels. What the game prints is kept in Output.
    public class Play
    {
        readonly StringWriter output = new StringWriter();
        float fingerX, fingerY;

        public Play()
        {
            // Console output is shared by the whole process, so each Play takes it over to collect
            // only its own lines. The assembly-wide setting above stops tests running in parallel
            // and mixing what they print.
            Console.SetOut(output);
            Engine = new Engine(480, 320);
            App = new CookingApp();
        }

        public Engine Engine { get; private set; }
        public CookingApp App { get; private set; }
        public string Output { get { return output.ToString(); } }
        public GameScene Game { get { return (GameScene)App.CurrentScene; } }
        public WorkSpace WorkSpace { get { return Game.WorkSpace; } }

        public void Frames(int count)
        {
            for (var i = 0; i < count; i++)
                Engine.Frame(App);
        }

        public void Tap(float x, float y)
        {
            // The touch is held for one frame before it lifts, so the game sees it both go down
            // and come up.
            Engine.TouchDown(x, y);
            Frames(1);
            Engine.TouchUp(x, y);
        }

        // Down, one move a frame to (x2, y2), then up there unless told to hold on.
        public void Drag(float x1, float y1, float x2, float y2, int steps, bool release = true)
        {
            Engine.TouchDown(x1, y1);
            fingerX = x1;
            fingerY = y1;
            MoveTo(x2, y2, steps);
            if (release)
                Engine.TouchUp(x2, y2);
        }

        // The finger held down moves on, one move a frame.
        public void MoveTo(float x, float y, int steps)
        {
            // Starts from where the finger is now, so a MoveTo picks up where a Drag with release
            // false, or an earlier MoveTo, stopped.
            float x1 = fingerX, y1 = fingerY;
            for (var i = 1; i <= steps; i++)
            {
                // One frame passes before each move, and the last move (i == steps) lands exactly
                // on the target. For example, 400 to 200 in 10 steps moves 20 pixels a frame.
                Frames(1);
                fingerX = x1 + (x - x1) * i / steps;
                fingerY = y1 + (y - y1) * i / steps;
                Engine.TouchMove(fingerX, fingerY);
            }
        }

        public void Release()
        {
            Engine.TouchUp(fingerX, fingerY);
        }

        // From the intro through the title's Play to the kitchen, with the dry station entered.
        public GameScene ToKitchen()
        {
            // The title appears after 125 frames, so 130 is enough. The Play tap starts the
            // kitchen scrolled to -1920, and 260 frames let it scroll to 0 with the dry station
            // active.
            Frames(130);
            Tap(240, 200);
            Frames(260);
            return Game;
        }

        // The named object on stage ("a/b" for the b inside a).
        public DisplayObject Find(string path)
        {
            DisplayObject found = Engine.Graphics.Stage;
            foreach (var name in path.Split('/'))
                found = found[name];
            return found;
        }

        // Every object of that name on stage, each with its centre on screen.
        public List<PointF> AllOnScreen(string name)
        {
            var found = new List<PointF>();
            collect(Engine.Graphics.Stage, name, found);
            return found;
        }

        void collect(DisplayObject parent, string name, List<PointF> found)
        {
            // Searches every level, so same-named objects nested inside others are found too.
            foreach (var child in parent.Children)
            {
                if (child.Name == name)
                    found.Add(child.GetBounds(Engine.Graphics.Stage).Center());
                collect(child, name, found);
            }
        }

        public PointF OnScreen(string path)
        {
            return Find(path).GetBounds(Engine.Graphics.Stage).Center();
        }

        // Drags the tomato from the dry tray onto the chopping board and lets it land.
        public void AddTomato()
        {
            Drag(86, 290, 240, 200, 12);
            Frames(40);
        }

        // Taps the right edge and lets the food land in the next station, count times.
        public void NextStation(int count = 1)
        {
            for (var i = 0; i < count; i++)
            {
                Tap(465, 150);
                Frames(90);
            }
        }
    }
}
