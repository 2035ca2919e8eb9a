/*
 * Exercises Food and LooseItem mostly by calling their methods rather than by touches. Heat is set
 * straight on the Food, items are broken down, promoted, bounced and moved by hand, and
 * SliceableMulti.Split runs on a bare square. Most tests start from kitchenWithTomato, so
 * LooseItems[0] is a tomato that has already landed on the board. Frames then advance the game so
 * timed changes such as heating, settling and tweens have run before each assertion.
 */
using System.Drawing;
using App1.Core;
using Millipede.Core;
using OpenTK;
using TK421;
using Xunit;

namespace App1.Tests
{
    // The food's heated states and cooking, LooseItem's break-down, promotion and movement, and the split.
    public class FoodTests
    {
        /// <summary>
        /// Play.ToKitchen, then Play.AddTomato. That is the tray drag onto the board plus 40 frames
        /// of landing, which leaves one loose item.
        /// </summary>
        static Play kitchenWithTomato()
        {
            var play = new Play();
            play.ToKitchen();
            play.AddTomato();
            return play;
        }

        /// <summary>
        /// A size by size square centred on its origin (offset -size/2, so size 40 spans -20..20).
        /// One image of a blank texture is passed as texture, image and view of a SliceableMulti.
        /// </summary>
        static SliceableMulti square(float size)
        {
            var image = new ImageDisplayObject(new Texture((int)size, (int)size), new Vector2(-size / 2, -size / 2), new Vector2(size, size));
            return new SliceableMulti(image.Texture, image, image);
        }

        [Fact]
        public void LowHeatOnlyWarmsWhileHigherHeatCooksTheItems()
        {
            var play = kitchenWithTomato();
            var food = play.WorkSpace.Food;

            // Heat1 for 600 frames gets no further than Warm1, and the item stays uncooked and
            // large.
            food.setHeatBeingApplied(CookingStation.HeatSetting.Heat1);
            play.Frames(600);
            Assert.Equal(Food.HeatedState.Warm1, food.CurrentHeatedState);
            Assert.Equal(LooseItem.FoodState.UncookedLarge, food.LooseItems[0].State);

            // Heat3 reaches Hot1 within 500 more frames and cooks the item without changing its
            // size.
            food.setHeatBeingApplied(CookingStation.HeatSetting.Heat3);
            play.Frames(500);
            Assert.Equal(Food.HeatedState.Hot1, food.CurrentHeatedState);
            Assert.Equal(LooseItem.FoodState.CookedLarge, food.LooseItems[0].State);

            // With the heat off the food cools back to Warm1, so the heated state follows the heat
            // in both directions.
            food.setHeatBeingApplied(CookingStation.HeatSetting.Off);
            play.Frames(300);
            Assert.Equal(Food.HeatedState.Warm1, food.CurrentHeatedState);
        }

        [Fact]
        public void BurntFoodStaysBurntAndFoodWithNothingInItNeverHeats()
        {
            // No tomato here. The food is empty while Heat5 runs for 900 frames, and it stays
            // Cold.
            var play = new Play();
            play.ToKitchen();
            var food = play.WorkSpace.Food;
            food.setHeatBeingApplied(CookingStation.HeatSetting.Heat5);
            play.Frames(900);
            Assert.Equal(Food.HeatedState.Cold, food.CurrentHeatedState);

            // The same drag as Play.AddTomato but without its settling frames. The heat is already
            // on when the item lands.
            play.Drag(86, 290, 240, 200, 12);
            play.Frames(900);
            Assert.Equal(Food.HeatedState.Burnt, food.CurrentHeatedState);
            // Burnt is final: 300 frames with the heat off leave it Burnt.
            food.setHeatBeingApplied(CookingStation.HeatSetting.Off);
            play.Frames(300);
            Assert.Equal(Food.HeatedState.Burnt, food.CurrentHeatedState);
        }

        [Fact]
        public void ItemsBreakDownOneSizeAtATimeAndOnlyAfterSettling()
        {
            var play = kitchenWithTomato();
            var item = play.WorkSpace.Food.LooseItems[0];
            var scale = item.Sliceable.Scale;
            // Straight after landing the item has not settled, so BreakDown refuses and returns
            // false.
            Assert.False(item.BreakDown());

            // After 30 frames it steps down one size, from large to medium. Its scale becomes 0.66
            // of the start, and an immediate second call refuses again.
            play.Frames(30);
            Assert.True(item.BreakDown());
            Assert.Equal(LooseItem.FoodState.UncookedMedium, item.State);
            Assert.Equal(scale * 0.66f, item.Sliceable.Scale, 3);
            Assert.False(item.BreakDown());

            // a half cut from it is medium too, and breaks down to the small size
            play.Tap(90, 200);
            // The tap at (90, 200) takes the knife, and the drag cuts across the item.
            play.Frames(30);
            play.Drag(120, 180, 360, 180, 10);
            // Read again because the cut replaced the item with its halves.
            item = play.WorkSpace.Food.LooseItems[0];
            Assert.True(item.HasBeenSliced);
            Assert.Equal(LooseItem.FoodState.UncookedMedium, item.State);

            // 61 frames before each further call. Small is the last size, so after reaching it at
            // scale 0.33 of the start the next call returns false.
            play.Frames(61);
            Assert.True(item.BreakDown());
            Assert.Equal(scale * 0.33f, item.Sliceable.Scale, 3);
            play.Frames(61);
            Assert.False(item.BreakDown());
            Assert.Equal(LooseItem.FoodState.UncookedSmall, item.State);

            // A cooked percent of 0.5 switches the small state to its cooked form.
            item.SetCookedPercent(0.5f);
            Assert.Equal(LooseItem.FoodState.CookedSmall, item.State);
        }

        [Fact]
        public void AWholeItemIsPromotedToItsChunkOnce()
        {
            var play = kitchenWithTomato();
            var item = play.WorkSpace.Food.LooseItems[0];
            var chunk = item.SliceableSibling;

            // Promotion puts the chunk in as the visible Sliceable and clears the sibling. With no
            // sibling left, a second call returns false.
            Assert.True(item.PromoteSibling());
            Assert.Same(chunk, item.Sliceable);
            Assert.True(chunk.Visible);
            Assert.Null(item.SliceableSibling);
            Assert.False(item.PromoteSibling());
        }

        [Fact]
        public void ADroppedItemBouncesAndAMovedItemArrives()
        {
            var play = kitchenWithTomato();
            var item = play.WorkSpace.Food.LooseItems[0];
            var rest = item.SliceablePosition;

            // After 6 frames of the bounce the item is more than a pixel above rest, and it is
            // back at rest by frame 26.
            item.BounceLooseItem(5f, 12, true);
            play.Frames(6);
            Assert.True(item.SliceableY < rest.Y - 1);
            play.Frames(20);
            Assert.Equal(rest.Y, item.SliceableY, 3);

            // Moved to rest plus (10, -4) with 12 as the frame count. After 13 frames it is
            // exactly there.
            item.MoveLooseItem(rest.Add(10, -4), 12, true);
            play.Frames(13);
            Assert.Equal(rest.X + 10, item.SliceableX, 3);
            Assert.Equal(rest.Y - 4, item.SliceableY, 3);
        }

        [Fact]
        public void SplitCutsAlongTheLineOrLeavesTheShapeWhole()
        {
            var play = new Play();
            // Side 40 gives an area of 1600. Position (5, 6) does not shift the cut, because the
            // cut points are in the square's own coordinates.
            var whole = square(40);
            whole.Position = new PointF(5, 6);

            // The line y = -5 crosses the square's span of -20..20. The halves are 40 x 15 = 600
            // and 40 x 25 = 1000, which add back to 1600.
            var halves = whole.Split(new PointF(-30, -5), new PointF(30, -5));
            Assert.Equal(2, halves.Length);
            Assert.Equal(1600, LooseItem.PolygonArea(halves[0].Vertices) + LooseItem.PolygonArea(halves[1].Vertices), 2);
            Assert.Equal(600, System.Math.Min(LooseItem.PolygonArea(halves[0].Vertices), LooseItem.PolygonArea(halves[1].Vertices)), 2);
            // halves[1] keeps the whole's position.
            Assert.Equal(whole.Position, halves[1].Position);
            Assert.Equal(2, halves[0].UVs.Count);

            // A line at y = 25 misses the square, and a zero-length line at (3, 3) cuts nothing.
            // In both cases Split returns the same object as its only element.
            Assert.Same(whole, Assert.Single(whole.Split(new PointF(-30, 25), new PointF(30, 25))));
            Assert.Same(whole, Assert.Single(whole.Split(new PointF(3, 3), new PointF(3, 3))));
        }

        [Fact]
        public void NeverMoreThan256PiecesTheSmallestGoFirst()
        {
            var play = kitchenWithTomato();
            var food = play.WorkSpace.Food;
            // 301 items in all. The first 40 have side 4 (area 16) and the rest side 20 (area
            // 400).
            for (var i = 0; i < 300; i++)
                food.AddLooseItem(new LooseItem(play.Game, LooseItem.FoodState.UncookedSmall, square(i < 40 ? 4 : 20), null));
            play.Tap(90, 200);
            play.Frames(30);

            // A knife cut. After it the count is held at exactly 256, and no piece with an area
            // under 20 is left.
            play.Drag(200, 100, 200, 240, 5);

            Assert.Equal(256, food.LooseItems.Count);
            Assert.DoesNotContain(food.LooseItems, item => LooseItem.PolygonArea(item.Sliceable.Vertices) < 20);
        }
    }
}
