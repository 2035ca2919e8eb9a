/*
 * Tests Tray and TrayItem outside the kitchen, using WatchedTray, which counts highlight calls,
 * and bare boxes as items. The last two tests instead drag items out of the kitchen's dry tray.
 * The standalone trays advance by calling Update through run. A Play is still made first.
 */
using System.Drawing;
using App1.Core;
using Millipede.Core;
using OpenTK;
using TK421;
using Xunit;

namespace App1.Tests
{
    // The trays' states and layout, and what becomes of an item taken out of a tray.
    public class TrayTests
    {
        /// <summary>
        /// Opened at (0, 260), hidden at (0, 325), 100 x 60. HighlightTrayItems only counts calls.
        /// </summary>
        class WatchedTray : Tray
        {
            public int Highlights;

            public WatchedTray(ItemSpacingMethod method)
                : base(new PointF(0, 260), new PointF(0, 325), new SizeF(100, 60), 10, 5, 30, method)
            {
            }

            public override void HighlightTrayItems()
            {
                Highlights++;
            }
        }

        /// <summary>
        /// A named clip holding one width x 20 image centred on its origin.
        /// </summary>
        static DisplayObject box(string name, float width)
        {
            var clip = new AnimatedDisplayObject { Name = name };
            clip.AddChild(new ImageDisplayObject(new Texture((int)width, 20), new Vector2(-width / 2, -10), new Vector2(width, 20)));
            return clip;
        }

        static void run(AppNode node, int frames)
        {
            for (var i = 0; i < frames; i++)
                node.Update();
        }

        [Fact]
        public void ATrayHighlightsOnlyOnItsFirstRevealAndHidesOffStage()
        {
            new Play();
            var tray = new WatchedTray(Tray.ItemSpacingMethod.Uniform);
            // Hidden places the view at the hidden position at once.
            tray.ChangeState(Tray.TrayState.Hidden);
            Assert.Equal(new PointF(0, 325), tray.View.Position);

            // Revealing takes more than 10 and up to 20 updates, and it highlights only when it
            // ends.
            tray.ChangeState(Tray.TrayState.Revealing);
            run(tray, 10);
            Assert.Equal(0, tray.Highlights);
            run(tray, 10);
            Assert.Equal(Tray.TrayState.Opened, tray.State);
            Assert.Equal(new PointF(0, 260), tray.View.Position);
            Assert.Equal(1, tray.Highlights);

            tray.ChangeState(Tray.TrayState.Hiding);
            run(tray, 20);
            Assert.Equal(Tray.TrayState.Hidden, tray.State);
            Assert.Equal(new PointF(0, 325), tray.View.Position);

            // MoveToChosen also opens the tray but does not highlight again.
            tray.ChangeState(Tray.TrayState.MoveToChosen);
            run(tray, 20);
            Assert.Equal(Tray.TrayState.Opened, tray.State);
            Assert.Equal(1, tray.Highlights);
        }

        [Fact]
        public void ItemsAreFoundByPrefixInXOrderAndLaidOutFromThePadding()
        {
            new Play();
            var source = new DisplayObject();
            source.AddChild(box("ItemWide", 40));
            source.AddChild(box("background", 100));
            source.AddChild(box("itemNarrow", 20));
            // itemNarrow moved to X -5 sorts first. The prefix match ignores case and leaves
            // background out.
            source.Children[2].X = -5;

            var found = Tray.FindAndXSortChildren(source, "item");
            Assert.Equal(new[] { "itemNarrow", "ItemWide" }, found.ConvertAll(child => child.Name));

            var byWidth = new WatchedTray(Tray.ItemSpacingMethod.ItemWidth);
            var uniform = new WatchedTray(Tray.ItemSpacingMethod.Uniform);
            foreach (var tray in new[] { byWidth, uniform })
            {
                tray.AddItem(new TrayItem(box("ItemA", 40), tray.View, 26, 6.5f));
                tray.AddItem(new TrayItem(box("ItemB", 20), tray.View, 26, 6.5f));
                tray.AddItem(new TrayItem(box("ItemC", 40), tray.View, 26, 6.5f));
            }
            // Boxes 40, 20 and 40 wide. With ItemWidth each gap is the two half widths plus 5 (30
            // to 65 is 20 + 10 + 5), while Uniform steps 45 each.
            Assert.Equal(new[] { 30f, 65f, 100f }, byWidth.TrayItems.ConvertAll(item => item.View.X));
            Assert.Equal(new[] { 30f, 75f, 120f }, uniform.TrayItems.ConvertAll(item => item.View.X));
            Assert.Equal(30, uniform.TrayItems[1].View.Y);

            // A scroll of -30 reaches the masked content after one update.
            uniform.ScrollBehaviour.Scroll = new PointF(-30, 0);
            run(uniform, 1);
            Assert.Equal(-30, uniform.ScrollContentParentMasked.X);
        }

        [Fact]
        public void ADraggedItemFollowsTheFingerAndAUsedOneGrowsBackInItsPlace()
        {
            var play = new Play();
            play.ToKitchen();
            // Held mid-drag, the tomato stays near the finger. On release the slot shows it at
            // width 7.5, and within 20 frames it grows back to 30.
            play.Frames(150);

            play.Drag(86, 290, 240, 200, 12, false);
            var held = play.OnScreen("ItemTomato");
            Assert.InRange(held.X, 215, 250);
            Assert.InRange(held.Y, 190, 210);
            play.Release();

            Assert.Equal(7.5f, play.Find("ItemTomato").GetBounds(play.Engine.Graphics.Stage).Width, 1);
            Assert.Equal(new PointF(86, 290), play.OnScreen("ItemTomato"));
            play.Frames(20);
            Assert.Equal(30, play.Find("ItemTomato").GetBounds(play.Engine.Graphics.Stage).Width, 1);
        }

        [Fact]
        public void AnItemTakenWhileTheTrayDrawsAttentionGoesBack()
        {
            var play = new Play();
            play.ToKitchen();

            // Salami taken straight after ToKitchen never reaches the food and goes back to X 233.
            play.Drag(233, 290, 240, 200, 12);
            play.Frames(20);

            Assert.Empty(play.WorkSpace.Food.LooseItems);
            Assert.Equal(233, play.OnScreen("ItemSalami").X, 1);
        }
    }
}
