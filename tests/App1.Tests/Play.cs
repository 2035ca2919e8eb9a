using System;
using System.IO;
using App1.Core;
using Millipede.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App1.Tests
{
    // Drives the game as examples/Host does: the stand-in engine for a 480 x 320 screen, CookingApp,
    // frames and one finger in screen pixels. What the game prints is kept in Output.
    public class Play
    {
        readonly StringWriter output = new StringWriter();

        public Play()
        {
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
            Engine.TouchDown(x, y);
            Frames(1);
            Engine.TouchUp(x, y);
        }

        // Down, one move a frame to (x2, y2), then up there unless told to hold on.
        public void Drag(float x1, float y1, float x2, float y2, int steps, bool release = true)
        {
            Engine.TouchDown(x1, y1);
            for (var i = 1; i <= steps; i++)
            {
                Frames(1);
                Engine.TouchMove(x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps);
            }
            if (release)
                Engine.TouchUp(x2, y2);
        }

        // From the intro through the title's Play to the kitchen, with the dry station entered.
        public GameScene ToKitchen()
        {
            Frames(130);
            Tap(240, 200);
            Frames(260);
            return Game;
        }

        // Taps the right edge and lets the food land in the next station.
        public void NextStation()
        {
            Tap(465, 150);
            Frames(90);
        }
    }
}
