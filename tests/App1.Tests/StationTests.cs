/*
 * Each test reaches its station through ToKitchen and NextStation counts: one for wet, two for
 * cooking, three for decorating, four for eating. It then checks the result by station state,
 * labels, positions and Output. Several tests set state straight on the Food or an item rather
 * than through touches.
 */
using System.Linq;
using App1.Core;
using Xunit;

namespace App1.Tests
{
    // The stations' rules: the cooking slider's notches, the eating station's choice of reaction, the
    // plate and bowl tests, the whisk, and the workspace's paging.
    public class StationTests
    {
        [Fact]
        public void TheBarPicksTheNotchUnderTheFingerAndALetGoSliderSnapsToTheNearest()
        {
            var play = new Play();
            play.ToKitchen();
            play.NextStation(2);
            var cooking = play.WorkSpace.CookingStation;

            // dragged while the slider's nudge swings back, it stays where the finger lets it go
            play.Frames(5);
            // The slider is dragged 50 to the right at the bar's height. After 60 frames it has
            // settled at X 50 on Heat5.
            var slider = play.OnScreen("heatSlider");
            play.Drag(slider.X, slider.Y, slider.X + 50, 262, 10);
            play.Frames(60);
            Assert.Equal(CookingStation.HeatSetting.Heat5, cooking.CurrentHeatSetting);
            Assert.Equal(50, play.Find("heatSlider").X, 3);

            // A tap at X 250 gives Heat3 with the slider at X 10.
            play.Tap(250, 262);
            play.Frames(20);
            Assert.Equal(CookingStation.HeatSetting.Heat3, cooking.CurrentHeatSetting);
            Assert.Equal(10, play.Find("heatSlider").X, 3);

            // A drag ending at X 218 gives Heat2 at X -10.
            play.Drag(250, 260, 218, 260, 4);
            play.Frames(20);
            Assert.Equal(CookingStation.HeatSetting.Heat2, cooking.CurrentHeatSetting);
            Assert.Equal(-10, play.Find("heatSlider").X, 3);

            // A tap at X 190 gives Off, and the flames show off.
            play.Tap(190, 262);
            play.Frames(20);
            Assert.Equal(CookingStation.HeatSetting.Off, cooking.CurrentHeatSetting);
            Assert.Equal("off", ((TK421.AnimatedDisplayObject)play.Find("flamesBG")).CurrentLabel);
        }

        // Food on the plate, made hot, overcooked or holding a whole fish, then fed to Boffo.
        [Theory]
        [InlineData("hot", "boffoEarSmoke")]
        [InlineData("overcooked", "boffoDislikes")]
        [InlineData("fish", "boffoFishBones")]
        public void TheEatingStationChoosesBoffosReactionFromTheFood(string food, string reaction)
        {
            var play = new Play();
            play.ToKitchen();
            // 150 more frames. Fish comes from X 429, the other cases take the tomato from X 86.
            play.Frames(150);
            play.Drag(food == "fish" ? 429 : 86, 290, 240, 200, 12);
            play.Frames(40);
            play.NextStation(4);
            play.Frames(60);
            if (food == "hot")
            {
                // Heat5 set straight on the Food for 560 frames reaches Hot1.
                play.WorkSpace.Food.setHeatBeingApplied(CookingStation.HeatSetting.Heat5);
                play.Frames(560);
                Assert.Equal(Food.HeatedState.Hot1, play.WorkSpace.Food.CurrentHeatedState);
            }
            else if (food == "overcooked")
            {
                // A cooked percent of 0.9 stands for overcooked.
                play.WorkSpace.Food.LooseItems[0].SetCookedPercent(0.9f);
            }

            play.Drag(240, 200, 240, 100, 10);
            // 31 frames after feeding, Boffo's label is the expected reaction.
            play.Frames(31);

            Assert.Equal(reaction, play.Game.Boffo.AnimationsClip.CurrentLabel);
        }

        [Fact]
        public void FoodLetGoAwayFromBoffoSlidesBackOntoThePlate()
        {
            var play = new Play();
            play.ToKitchen();
            play.AddTomato();
            play.NextStation(4);
            play.Frames(60);

            // Let go at (420, 120), away from Boffo, the food is left off its place. Within 30
            // frames it is back at X 0 with its item.
            play.Drag(240, 200, 420, 120, 10);
            Assert.NotEqual(0, play.WorkSpace.Food.View.X);
            play.Frames(30);

            Assert.Equal(0, play.WorkSpace.Food.View.X);
            Assert.Single(play.WorkSpace.Food.LooseItems);
        }

        [Fact]
        public void SauceAwayFromThePlateLeavesTheFoodAndTheBottleGoesBack()
        {
            var play = new Play();
            play.ToKitchen();
            play.NextStation(3);
            play.Tap(100, 200);
            play.Frames(60);

            // The bottle goes up, across to the right and down to (440, 130), away from the plate.
            // No decoration, no sauce sound, and the bottle is back at (32, 290).
            play.Drag(32, 290, 32, 20, 10, false);
            play.MoveTo(440, 20, 10);
            play.MoveTo(440, 130, 4);
            play.Release();
            play.Frames(30);

            Assert.False(play.WorkSpace.Food.HasDecoration);
            Assert.DoesNotContain("sound sfx.decorate.sauce", play.Output);
            Assert.Contains(new System.Drawing.PointF(32, 290), play.AllOnScreen("ItemTomatoSauce"));
        }

        [Fact]
        public void AWetItemMissingTheBowlGoesBackAndTheBowlKeepsThreeSwirls()
        {
            var play = new Play();
            play.ToKitchen();
            play.NextStation();

            // Dropped at (420, 180), the milk misses the bowl and adds nothing.
            play.Drag(46, 290, 420, 180, 10);
            play.Frames(30);
            Assert.Empty(play.WorkSpace.Food.LiquidItems);

            // Four pours. Each waits 90 frames, and the bowl ends with the three liquids in the
            // order asserted.
            foreach (var x in new[] { 46, 164, 46, 105 })
            {
                play.Drag(x, 290, 240, 200, 10);
                play.Frames(90);
            }
            var liquids = play.WorkSpace.Food.LiquidItems;
            Assert.Equal(new[] { WetItem.WetItemType.Egg, WetItem.WetItemType.Milk, WetItem.WetItemType.Water }, liquids.Select(l => l.WetItemType));
        }

        [Fact]
        public void TheRunningWhiskBreaksItemsInTheBowl()
        {
            var play = new Play();
            play.ToKitchen();
            play.AddTomato();
            play.NextStation();
            play.Tap(240, 200);
            play.Frames(30);

            // Holding the running mixer for 240 frames turns the tomato into seven loose items.
            play.Drag(306, 126, 260, 190, 5, false);
            play.Frames(240);
            play.Release();

            Assert.Equal(7, play.WorkSpace.Food.LooseItems.Count);
        }

        [Fact]
        public void AShortSwipeOrAnEdgeDragKeepsTheStationAndAToolModeStopsPaging()
        {
            var play = new Play();
            play.ToKitchen();

            // A 30-pixel swipe over 30 steps is too short to page, and the scroll stays at 0.
            play.Drag(300, 150, 270, 150, 30);
            play.Frames(60);
            Assert.Same(play.WorkSpace.DryStation, play.WorkSpace.ActiveStation);
            Assert.Equal(0, play.Game.ScrollX);

            // Knife mode fades the middle layer to alpha 0. Neither a swipe nor a right-edge tap
            // pages in that mode.
            play.Tap(90, 200);
            play.Frames(30);
            Assert.Equal(0, play.WorkSpace.LayerMiddle.Alpha);
            play.Drag(400, 150, 200, 150, 10);
            play.Tap(465, 150);
            play.Frames(60);
            Assert.Same(play.WorkSpace.DryStation, play.WorkSpace.ActiveStation);
            Assert.Equal(0, play.Game.ScrollX);

            // Back brings alpha back to 1.
            play.Tap(130, 30);
            play.Frames(30);
            Assert.Equal(1, play.WorkSpace.LayerMiddle.Alpha);

            play.NextStation();
            // At the wet station, a vertical drag near the left edge does not page.
            play.Drag(20, 250, 20, 150, 10);
            play.Frames(120);
            Assert.Same(play.WorkSpace.WetStation, play.WorkSpace.ActiveStation);
        }
    }
}
