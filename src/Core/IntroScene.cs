/*
 * Shows a one-off splash before the title screen. Prepare declares the intro library and splash
 * sound, and Begin plays the sound, centres the loaded intro template and runs its looping clip.
 * When the clip completes, the app moves on to TitleScene, and CanGoBack blocks leaving the intro
 * any other way.
 */
using System.Drawing;
using TK421;

namespace App1.Core
{
    public class IntroScene : CookingAppNode
    {
        public IntroScene()
        {
        }

        public override void Prepare()
        {
            base.Prepare();
            RequireLibrary("intro", string.Empty, true);
            RequireSFXPrefix("sfx.splash", 1);

        }

        public override void Begin()
        {
            // Centres a 480 by 320 layout in the logical screen; for example, a logical width of
            // 568 gives X = (568 - 480) * 0.5 = 44.
            View.X = (ScreenFit.LogicalSize.Width - 480) * 0.5f;
            View.Y = (ScreenFit.LogicalSize.Height - 320) * 0.5f;
                       
            PlaySFX("sfx.splash");
            audioEngine.Synchronise();
            
            var intro = graphicsEngine.LibraryManager.LoadFromTemplate("IntroScene");
            View.AddChild(intro);

            intro.Position = PointF.Empty;

            var loopy = intro["loopy"] as AnimatedDisplayObject;
            var bkg  = (ImageDisplayObject)intro["background"];
            bkg.ShrinkUVs(4);

            // The scene switch is deferred one frame through Dispatch, so it runs outside the
            // clip's completion callback.
            loopy.Play(0, clip => Dispatch.InFrames(1, End));
        }

        void End()
        {
            App.CurrentScene = new TitleScene();
        }

        public override void Dispose()
        {
            View.RemoveAllChildren();
            base.Dispose();
        }

        public override bool CanGoBack()
        {
            return false;
        }
    }
}
