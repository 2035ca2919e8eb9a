/*
 * Walks the game from a fresh Play as a player would: intro, title, parents' page, paging between
 * the five kitchen stations and each station's tools. Each test reaches its start with frames and
 * touches, mostly ToKitchen, AddTomato and NextStation, so every step depends on the timing of the
 * steps before it. Results are checked through scene and station types, tool modes, Boffo's state
 * and label, positions on screen, and the text the game prints to Output. Output is matched by
 * substring ("sound ...", "clip ...") and grows through the whole test. A check for something only
 * after a point therefore slices Output from a length taken earlier.
 */
using System.Drawing;
using System.Linq;
using App1.Core;
using Xunit;

namespace App1.Tests
{
    // One test for each thing the game lets a player do, driven by frames and touches as a player drives the game.
    public class PlayThroughTests
    {
        [Fact]
        public void IntroPlaysThenTheTitleShows()
        {
            var play = new Play();
            // The intro is current from construction and has already printed its splash sound and
            // clip before any frame runs.
            Assert.IsType<IntroScene>(play.App.CurrentScene);
            Assert.Contains("sound sfx.splash", play.Output);
            Assert.Contains("clip loopy", play.Output);

            // 125 frames carry the intro into the title.
            play.Frames(125);

            Assert.IsType<TitleScene>(play.App.CurrentScene);
        }

        [Fact]
        public void TitleDropsInBoffoIdlesAndPlayOpensTheKitchen()
        {
            var play = new Play();
            // Stepping one frame at a time catches the title's first frame, when its clip is still
            // at Y 20.
            while (!(play.App.CurrentScene is TitleScene))
                play.Frames(1);
            Assert.Equal(20, play.Find("titleClip").Y);
            Assert.Equal(new PointF(240, 160), play.OnScreen("titleBackgroundClip"));

            // 30 frames later the title clip has dropped to Y 50, and the title music and Boffo's
            // idle scratch have started.
            play.Frames(30);

            Assert.Equal(50, play.Find("titleClip").Y);
            Assert.Contains("sound music_loop_title", play.Output);
            Assert.Contains("clip boffo boffoIdleScratch", play.Output);
            // The Play button changes scene within the tap's single frame.
            play.Tap(240, 200);
            Assert.IsType<GameScene>(play.App.CurrentScene);
        }

        [Fact]
        public void ParentsInfoShowsScrollsAndGoesBack()
        {
            var play = new Play();
            // 130 frames is past the intro's 125, so the title is up. The tap at (60, 290) opens
            // the parents' page and hides the play button and title.
            play.Frames(130);
            play.Tap(60, 290);
            Assert.True(play.Find("parentsContent").Visible);
            Assert.False(play.Find("playButtonClip").Visible);
            Assert.False(play.Find("titleClip").Visible);

            // An upward drag scrolls the page, and after 60 frames of coasting its content is
            // above Y 20.
            play.Drag(240, 250, 240, 100, 10);
            play.Frames(60);
            Assert.True(play.Find("parentsContent").Y < 20);

            // The tap at (40, 40) closes the page and shows the play button again.
            play.Tap(40, 40);
            Assert.False(play.Find("parentsContent").Visible);
            Assert.True(play.Find("playButtonClip").Visible);
            play.Tap(240, 200);
            Assert.IsType<GameScene>(play.App.CurrentScene);
        }

        [Fact]
        public void KitchenScrollsToTheDryStationRaisesItsTrayAndHomeGoesBack()
        {
            var play = new Play();
            play.Frames(130);
            play.Tap(240, 200);
            // On entering, the kitchen starts scrolled to -1920 and Boffo plays his intro.
            Assert.Equal(-1920, play.Game.ScrollX);
            Assert.Contains("clip boffo boffoIntro", play.Output);

            // 260 frames scroll it to 0 with the dry station active, Boffo idle and the dry tray
            // raised (broccoli between Y 280 and 300).
            play.Frames(260);

            Assert.Equal(0, play.Game.ScrollX);
            Assert.Same(play.WorkSpace.DryStation, play.WorkSpace.ActiveStation);
            Assert.Equal(Boffo.BoffoState.Idle, play.Game.Boffo.State);
            Assert.InRange(play.OnScreen("ItemBroccoli").Y, 280, 300);
            // (70, 30) is the home button, which goes back to the title.
            play.Tap(70, 30);
            Assert.IsType<TitleScene>(play.App.CurrentScene);
        }

        [Fact]
        public void SwipeAndEdgeTapsMoveFromStationToStation()
        {
            var play = new Play();
            play.ToKitchen();

            // A 200-pixel swipe to the left pages to the wet station. Its tray rises with the milk
            // while the dry tray's broccoli drops below the 320-pixel screen.
            play.Drag(400, 150, 200, 150, 10);
            play.Frames(90);
            Assert.Same(play.WorkSpace.WetStation, play.WorkSpace.ActiveStation);
            Assert.InRange(play.OnScreen("ItemMilk").Y, 280, 300);
            Assert.True(play.OnScreen("ItemBroccoli").Y > 320);

            // A right-edge tap moves on to cooking. The wet tray goes down and the heat slider
            // moves off -50.
            play.NextStation();
            Assert.Same(play.WorkSpace.CookingStation, play.WorkSpace.ActiveStation);
            Assert.True(play.OnScreen("ItemMilk").Y > 320);
            Assert.NotEqual(-50, play.Find("heatSlider").X);

            // A left-edge tap goes back to wet and parks the slider at -50 again.
            play.Tap(15, 150);
            play.Frames(90);
            Assert.Same(play.WorkSpace.WetStation, play.WorkSpace.ActiveStation);
            Assert.Equal(-50, play.Find("heatSlider").X);
        }

        [Fact]
        public void DryIngredientsGoToTheBoardToBoffoOrBack()
        {
            var play = new Play();
            play.ToKitchen();

            // The tomato lands as the only loose item with a thud, and its tray slot is filled
            // again at X 86.
            play.AddTomato();
            Assert.Single(play.WorkSpace.Food.LooseItems);
            Assert.Contains("sound sfx.chopping.softthud", play.Output);
            Assert.Equal(86, play.OnScreen("ItemTomato").X, 1);

            // Held over Boffo without letting go, the drag opens his mouth. Letting go makes him
            // chew, and 35 frames later he shows dislike.
            play.Drag(135, 290, 240, 100, 12, false);
            Assert.Equal(Boffo.BoffoState.MouthOpen, play.Game.Boffo.State);
            play.Engine.TouchUp(240, 100);
            Assert.Equal(Boffo.BoffoState.EatActionChewing, play.Game.Boffo.State);
            play.Frames(35);
            Assert.Equal("boffoDislikes", play.Game.Boffo.AnimationsClip.CurrentLabel);

            // Cheese let go at (420, 160) misses the board. Still one loose item, and the cheese
            // is back at X 184.
            play.Drag(184, 290, 420, 160, 12);
            play.Frames(40);
            Assert.Single(play.WorkSpace.Food.LooseItems);
            Assert.Equal(184, play.OnScreen("ItemCheese").X, 1);

            // A drag along the tray row scrolls the tray and pushes the broccoli past the left
            // edge.
            play.Drag(400, 290, 100, 290, 10);
            play.Frames(60);
            Assert.True(play.OnScreen("ItemBroccoli").X < 0);
        }

        [Fact]
        public void KnifeCutsTheFoodAndBoffoReactsOnTheWayOut()
        {
            var play = new Play();
            play.ToKitchen();
            play.AddTomato();

            // (90, 200) takes the knife: Cutting mode, the back button shown and the cutting hint
            // played.
            play.Tap(90, 200);
            play.Frames(30);
            Assert.Equal(Station.ToolMode.Cutting, play.WorkSpace.DryStation.Mode);
            Assert.True(play.Find("backButton").Visible);
            Assert.Contains("clip GestureHintCutting hint", play.Output);

            // A vertical stroke through the tomato leaves two halves, both marked sliced.
            play.Drag(220, 100, 220, 240, 10);
            Assert.Equal(2, play.WorkSpace.Food.LooseItems.Count);
            Assert.All(play.WorkSpace.Food.LooseItems, item => Assert.True(item.HasBeenSliced));

            // (130, 30) is the back button. It gives mode None and a clap, and 30 frames later the
            // knife is back at (90, 200).
            play.Tap(130, 30);
            Assert.Equal(Station.ToolMode.None, play.WorkSpace.DryStation.Mode);
            Assert.Equal("boffoIdleClap", play.Game.Boffo.AnimationsClip.CurrentLabel);
            play.Frames(30);
            Assert.Equal(new PointF(90, 200), play.AllOnScreen("knife").Single());

            // the knife again before the home button has slid back in: it stays hidden
            play.Tap(90, 200);
            play.Frames(30);
            // Here only 4 frames pass before the knife is taken again, where the first exit waited
            // 30.
            play.Tap(130, 30);
            play.Frames(4);
            var knife = play.AllOnScreen("knife").Single();
            play.Tap(knife.X, knife.Y);
            play.Frames(30);
            Assert.False(play.Find("buttonHomeClip").Visible);

            // a cut, then the knife again while Boffo still reacts: idling on after it, he sleeps without a sound
            play.Drag(120, 180, 360, 180, 10);
            play.Tap(130, 30);
            play.Frames(15);
            knife = play.AllOnScreen("knife").Single();
            play.Tap(knife.X, knife.Y);
            // Output's length before the long wait marks where the new text starts.
            var heard = play.Output.Length;
            // After 1500 frames the station is still in Cutting mode.
            play.Frames(1500);
            Assert.Equal(Station.ToolMode.Cutting, play.WorkSpace.DryStation.Mode);
            Assert.Contains("clip boffo boffoIdleSleepLoop", play.Output.Substring(heard));
            Assert.DoesNotContain("sound sfx.boffo.snore", play.Output.Substring(heard));
        }

        [Fact]
        public void GraterTurnsAWholeItemIntoSixPiecesThenSmallerOnes()
        {
            var play = new Play();
            play.ToKitchen();
            play.AddTomato();
            // (380, 200) takes the grater.
            play.Tap(380, 200);
            play.Frames(30);
            Assert.Equal(Station.ToolMode.Grating, play.WorkSpace.DryStation.Mode);

            // A short 6-step rub on the whole tomato leaves seven loose items.
            play.Drag(200, 160, 230, 170, 6);
            Assert.Equal(7, play.WorkSpace.Food.LooseItems.Count);

            // After 70 frames a longer rub breaks at least one piece down to medium.
            play.Frames(70);
            play.Drag(200, 160, 230, 170, 30);
            Assert.Contains(play.WorkSpace.Food.LooseItems, item => item.State == LooseItem.FoodState.UncookedMedium);

            // Back, then the grater again, and Grating mode is entered once more.
            play.Tap(130, 30);
            play.Frames(30);
            play.Tap(380, 200);
            play.Frames(30);
            Assert.Equal(Station.ToolMode.Grating, play.WorkSpace.DryStation.Mode);
        }

        [Fact]
        public void WetIngredientsPourIntoTheBowlOrGoToBoffo()
        {
            var play = new Play();
            play.ToKitchen();
            play.NextStation();

            // Milk from X 46 poured over the bowl plays the pour sound and clip, and milk becomes
            // the only liquid.
            play.Drag(46, 290, 240, 200, 10);
            play.Frames(60);
            Assert.Contains("sound sfx.mixing.liquidpour", play.Output);
            Assert.Contains("clip ItemMilk milkPour", play.Output);
            Assert.Equal(WetItem.WetItemType.Milk, play.WorkSpace.Food.LiquidItems.Single().WetItemType);

            // A second pour goes to index 0, ahead of the milk.
            play.Drag(223, 290, 240, 200, 10);
            Assert.Equal(WetItem.WetItemType.Butter, play.WorkSpace.Food.LiquidItems[0].WetItemType);
            play.Frames(60);

            // The item at X 105 dragged up to Boffo is swallowed and does not join the bowl, which
            // still holds two liquids.
            play.Drag(105, 290, 240, 90, 10);
            play.Frames(80);
            Assert.Contains("clip boffo boffoSwallow", play.Output);
            Assert.Equal(2, play.WorkSpace.Food.LiquidItems.Count);
        }

        [Fact]
        public void MixingStirsTheLiquidRunsTheMixerAndBakesOnLeaving()
        {
            var play = new Play();
            play.ToKitchen();
            play.NextStation();
            play.Drag(46, 290, 240, 200, 10);
            play.Frames(80);
            // The wet clip's scale once full, to compare with the refill at the end.
            var filled = play.WorkSpace.Food.WetFoodClip.Scale;

            // A tap on the bowl takes the whisk. A stroke across it raises the liquid's mixed
            // value.
            play.Tap(240, 200);
            play.Frames(30);
            Assert.Equal(Station.ToolMode.Mixing, play.WorkSpace.WetStation.Mode);
            play.Drag(180, 220, 240, 240, 6);
            Assert.True(play.WorkSpace.Food.LiquidItems[0].mixed > 0);

            // (380, 180) sets Speed2. Holding a drag from (306, 126) runs the mixer, plays its
            // medium sound and turns the arm below 0.15.
            play.Tap(380, 180);
            Assert.Equal(WetStation.ElectricMixerSpeed.Speed2, play.WorkSpace.WetStation.Speed);
            play.Drag(306, 126, 260, 190, 5, false);
            Assert.Contains("sound sfx.mixing.medium", play.Output);
            Assert.True(play.Find("arm").Rotation < 0.15f);
            play.Engine.TouchUp(260, 190);

            // Back, then on to cooking. The bowl's liquid turns into one loose item named
            // SliceableLiquid.
            play.Tap(130, 30);
            play.Frames(30);
            play.NextStation();
            Assert.Empty(play.WorkSpace.Food.LiquidItems);
            Assert.Equal("SliceableLiquid", play.WorkSpace.Food.LooseItems.Single().Sliceable.Name);

            // back in the bowl, the next pour fills it from empty again
            play.Tap(15, 150);
            play.Frames(90);
            play.Drag(46, 290, 240, 200, 10);
            play.Frames(80);
            // Equal to the first fill to three places.
            Assert.Equal(filled, play.WorkSpace.Food.WetFoodClip.Scale, 3);
        }

        [Fact]
        public void TheStoveHeatsAndBurnsTheFoodAndTurnsOffOnLeaving()
        {
            var play = new Play();
            play.ToKitchen();
            play.AddTomato();
            play.NextStation(2);

            // (290, 262) on the heat bar sets Heat5, shows the stove's heat5 label and plays
            // sizzle5.
            play.Tap(290, 262);
            play.Frames(30);
            var cooking = play.WorkSpace.CookingStation;
            Assert.Equal(CookingStation.HeatSetting.Heat5, cooking.CurrentHeatSetting);
            Assert.Equal("heat5", ((TK421.AnimatedDisplayObject)play.Find("stove")).CurrentLabel);
            Assert.Contains("sound sfx.cooking.sizzle5", play.Output);

            // After 400 frames the food is Warm2 and the item cooked. After 500 more it is Burnt,
            // and 60 more bring Boffo's burnt loop.
            play.Frames(400);
            Assert.Equal(Food.HeatedState.Warm2, play.WorkSpace.Food.CurrentHeatedState);
            Assert.True(play.WorkSpace.Food.LooseItems[0].Cooked);
            play.Frames(500);
            Assert.Equal(Food.HeatedState.Burnt, play.WorkSpace.Food.CurrentHeatedState);
            play.Frames(60);
            Assert.Contains("clip boffo boffoCookingBurntLoop", play.Output);

            // Leaving the station turns the heat off and plays Boffo's burnt outro.
            play.Tap(15, 150);
            play.Frames(90);
            Assert.Equal(CookingStation.HeatSetting.Off, cooking.CurrentHeatSetting);
            Assert.Contains("clip boffo boffoCookingBurntOutro", play.Output);
        }

        [Fact]
        public void SaucesAndShakersDecorateTheFood()
        {
            var play = new Play();
            play.ToKitchen();
            play.NextStation(3);

            // (100, 200) takes the sauces.
            play.Tap(100, 200);
            play.Frames(60);
            Assert.Equal(Station.ToolMode.Sauces, play.WorkSpace.DecoratingStation.Mode);
            // The bottle at X 32 is held over the food, moved a little and let go. This plays the
            // hint and sauce sound and leaves a decoration.
            play.Drag(32, 290, 230, 140, 10, false);
            play.MoveTo(250, 145, 4);
            play.Release();
            Assert.Contains("clip GestureHintSauces hint", play.Output);
            Assert.Contains("sound sfx.decorate.sauce", play.Output);
            Assert.True(play.WorkSpace.Food.HasDecoration);

            // After Back, the decoration is a loose item named Decoration.
            play.Tap(130, 30);
            play.Frames(60);
            Assert.Contains(play.WorkSpace.Food.LooseItems, item => item.Sliceable.Name == "Decoration");

            // After 120 frames, (380, 200) takes the shakers. Shaking the one at X 71 and going
            // back makes Boffo sneeze.
            play.Tap(380, 200);
            play.Frames(120);
            play.Drag(71, 290, 230, 140, 10, false);
            play.MoveTo(250, 145, 4);
            play.Release();
            play.Tap(130, 30);
            Assert.Equal("boffoSneeze", play.Game.Boffo.AnimationsClip.CurrentLabel);
        }

        [Fact]
        public void BoffoEatsTheFoodAndTheKitchenStartsAgain()
        {
            var play = new Play();
            play.ToKitchen();
            play.AddTomato();
            // Four stations on is eating. Within 30 frames Boffo asks to be fed.
            play.NextStation(4);
            Assert.Same(play.WorkSpace.EatingStation, play.WorkSpace.ActiveStation);
            play.Frames(30);
            Assert.Contains("clip boffo boffoIdleFeedMe", play.Output);

            var food = play.WorkSpace.Food;
            play.Frames(60);

            // Food dragged up to Boffo is replaced by a fresh, inedible Food while he chews. 300
            // frames later the kitchen is back at the dry station.
            play.Drag(240, 200, 240, 100, 10);
            Assert.NotSame(food, play.WorkSpace.Food);
            Assert.False(play.WorkSpace.Food.IsEdible);
            Assert.Equal(Boffo.BoffoState.EatActionChewing, play.Game.Boffo.State);
            play.Frames(300);
            Assert.Same(play.WorkSpace.DryStation, play.WorkSpace.ActiveStation);
        }

        [Fact]
        public void BoffoSleepsAtTheDryStationAndATouchWakesHim()
        {
            var play = new Play();
            play.ToKitchen();
            // 200 idle frames at the dry station put Boffo to sleep, snoring.
            play.Frames(200);
            Assert.Equal("boffoIdleSleepLoop", play.Game.Boffo.AnimationsClip.CurrentLabel);
            Assert.Contains("sound sfx.boffo.snore", play.Output);

            // A touch at (240, 60) wakes him within 2 frames.
            play.Tap(240, 60);
            play.Frames(2);

            Assert.Equal("boffoIdleSleepWake", play.Game.Boffo.AnimationsClip.CurrentLabel);
            Assert.Contains("sound sfx.boffo.wake", play.Output);
        }
    }
}
