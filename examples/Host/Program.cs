// The phone's part: makes the stand-in engine for a 480 x 320 screen, starts the game and feeds it
// frames and one finger's touches, one command a line from standard input (see README.md).
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using App1.Core;
using Millipede.Core;
using TK421;

namespace Host
{
    /// <summary>
    /// Holds one engine, one game and the last scene it reported, all shared by the static methods.
    /// </summary>
    public static class Program
    {
        static Engine engine;
        static CookingApp app;
        /// <summary>
        /// Compared by reference so a scene is reported once, when it replaces the previous one.
        /// </summary>
        static CookingAppNode shownScene;

        /// <summary>
        /// Reads commands until standard input ends and reports the first scene before any command.
        /// </summary>
        public static void Main()
        {
            engine = new Engine(480, 320);
            app = new CookingApp();
            sceneChanged();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                // Words after the command become numbers read with the invariant culture; a word
                // that does not parse counts as 0, so "tap 10 x" taps at 10, 0.
                var n = words.Skip(1).Select(word => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0).ToArray();
                // Echoes each command before its output so a transcript shows which command caused
                // what.
                Console.WriteLine("> " + line.Trim());
                switch (words[0])
                {
                    case "frames": frames((int)n[0]); break;
                    case "down": engine.TouchDown(n[0], n[1]); break;
                    case "move": engine.TouchMove(n[0], n[1]); break;
                    case "up": engine.TouchUp(n[0], n[1]); break;
                    // The press lasts exactly one frame before the release.
                    case "tap":
                        engine.TouchDown(n[0], n[1]);
                        frames(1);
                        engine.TouchUp(n[0], n[1]);
                        break;
                    // Arguments are x0 y0 x1 y1 steps; "drag 0 0 100 50 4" runs a frame before
                    // each move to 25,12.5, 50,25, 75,37.5 and 100,50, then lifts at 100,50; with
                    // 0 steps it presses and lifts without a frame.
                    case "drag":
                        engine.TouchDown(n[0], n[1]);
                        for (var i = 1; i <= (int)n[4]; i++)
                        {
                            frames(1);
                            engine.TouchMove(n[0] + (n[2] - n[0]) * i / n[4], n[1] + (n[3] - n[1]) * i / n[4]);
                        }
                        engine.TouchUp(n[2], n[3]);
                        break;
                    case "find": find(words[1], false); break;
                    case "show": find(words[1], true); break;
                    default: Console.WriteLine("unknown command " + words[0]); break;
                }
                // A touch can change the scene without a frame, so the scene is checked again
                // after every command.
                sceneChanged();
            }
        }

        /// <summary>
        /// The scene is checked after each frame, so every scene reached during a run of frames is
        /// reported in order.
        /// </summary>
        static void frames(int count)
        {
            for (var i = 0; i < count; i++)
            {
                engine.Frame(app);
                sceneChanged();
            }
        }

        static void sceneChanged()
        {
            if (app.CurrentScene != shownScene)
            {
                shownScene = app.CurrentScene;
                Console.WriteLine("scene " + shownScene.GetType().Name);
            }
        }

        // NAME may be a path a/b: the b inside the a.
        static void find(string path, bool subtree)
        {
            // Walks the stage one name at a time; once a step finds nothing the rest of the path
            // stays null.
            DisplayObject found = engine.Graphics.Stage;
            foreach (var name in path.Split('/'))
                found = found == null ? null : found[name];
            if (found == null)
                Console.WriteLine(path + " not on stage");
            else
                describe(found, subtree, "");
        }

        static void describe(DisplayObject displayObject, bool subtree, string indent)
        {
            // Bounds are measured in stage coordinates so every described object shares one frame
            // of reference.
            var bounds = displayObject.GetBounds(engine.Graphics.Stage);
            var shown = true;
            // Counts as shown only if the object and every ancestor up to the root are visible.
            for (var ancestor = displayObject; ancestor != null; ancestor = ancestor.Parent)
                shown &= ancestor.Visible;
            var centre = bounds.Center();
            // Prints the name or else the type name, with centre and size rounded to whole
            // numbers.
            Console.WriteLine("{0}{1} at {2:0} {3:0} size {4:0} {5:0}{6}", indent, displayObject.Name ?? displayObject.GetType().Name,
                centre.X, centre.Y, bounds.Width, bounds.Height, shown ? "" : " hidden");
            if (subtree)
            {
                // Each level down is indented two more spaces.
                foreach (var child in displayObject.Children)
                    describe(child, true, indent + "  ");
            }
        }
    }
}
