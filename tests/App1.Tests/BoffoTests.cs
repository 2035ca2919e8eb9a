/*
 * Each test builds its own Play, reaches the kitchen, and then either calls Boffo directly or taps
 * and drags in screen coordinates, moving time on with Frames and checking clip labels, Boffo's
 * state, on-screen positions and the lines collected in play.Output.
 */
using App1.Core;
using Xunit;

namespace App1.Tests
{
    // Boffo's reactions to each ingredient, his mouth, and his reactions after a tool was used.
    public class BoffoTests
    {
        /// <summary>
        /// Each row pairs an ingredient with the label his eating action starts on and the reaction
        /// label expected 31 frames later; Chilli is the only row whose action is a swallow rather
        /// than an eat.
        /// </summary>
        [Theory]
        [InlineData(DryItem.DryItemType.Spinach, "boffoEat", "boffoFoodTeeth")]
        [InlineData(DryItem.DryItemType.Fish, "boffoEat", "boffoFishBones")]
        [InlineData(DryItem.DryItemType.Chilli, "boffoSwallow", "boffoEarSmoke")]
        [InlineData(DryItem.DryItemType.Onion, "boffoEat", "boffoDislikes")]
        [InlineData(DryItem.DryItemType.Cheese, "boffoEat", "boffoLikes")]
        public void BoffoEatsEachDryIngredientHisWay(DryItem.DryItemType type, string action, string reaction)
        {
            var play = new Play();
            var boffo = play.ToKitchen().Boffo;

            boffo.Eat(DryItem.BoffoEatingAction(type), DryItem.BoffoEatingReaction(type));
            Assert.Equal(action, boffo.AnimationsClip.CurrentLabel);
            // After 31 frames the action is expected to have given way to the reaction label.
            play.Frames(31);

            Assert.Equal(reaction, boffo.AnimationsClip.CurrentLabel);
        }

        [Fact]
        public void BoffoLikesFoodFourWaysInTurn()
        {
            var play = new Play();
            var boffo = play.ToKitchen().Boffo;
            var seen = new System.Collections.Generic.List<string>();
            // Five likes in a row, where the fifth label repeats the first, so the liking
            // reactions are expected to rotate through four labels.
            for (var i = 0; i < 5; i++)
            {
                boffo.Eat(Boffo.BoffoState.EatActionChewing, Boffo.BoffoState.EatReactionLikes);
                play.Frames(31);
                seen.Add(boffo.AnimationsClip.CurrentLabel);
                // A second 31 frames separates each reaction from the next Eat call.
                play.Frames(31);
            }

            Assert.Equal(new[] { "boffoLikes", "boffoLove", "boffoBurp", "boffoMoar", "boffoLikes" }, seen);
            Assert.Contains("sound sfx.boffo.licklips", play.Output);
            Assert.Contains("sound sfx.boffo.moar", play.Output);
        }

        [Fact]
        public void AnItemDroppedOnBoffoWhileHeChewsGoesBackToTheTray()
        {
            var play = new Play();
            play.ToKitchen();
            // The first drag, starting at 86,290, must leave Boffo chewing.
            play.Drag(86, 290, 240, 100, 12);
            Assert.Equal(Boffo.BoffoState.EatActionChewing, play.Game.Boffo.State);

            // The second drag, from 135,290, arrives while he chews; the carrot must end back at x
            // 135 to one decimal place, with no loose food left.
            play.Drag(135, 290, 240, 100, 12);
            play.Frames(20);

            Assert.Equal(Boffo.BoffoHitResult.HitWithMouthClosed, play.Game.Boffo.HitTestBoffo(new System.Drawing.PointF(0, -60)));
            Assert.Equal(135, play.OnScreen("ItemCarrot").X, 1);
            Assert.Empty(play.WorkSpace.Food.LooseItems);
        }

        [Fact]
        public void NothingDoneWithAToolMeansNoReactionOnTheWayOut()
        {
            var play = new Play();
            play.ToKitchen();
            // Two taps 30 frames apart with nothing else between them; afterwards Boffo must still
            // be Idle and no clap sound may appear in the output.
            play.Tap(90, 200);
            play.Frames(30);

            play.Tap(130, 30);

            Assert.Equal(Boffo.BoffoState.Idle, play.Game.Boffo.State);
            Assert.DoesNotContain("sound sfx.boffo.claps", play.Output);
        }

        [Fact]
        public void BoffoClapsAtTheDecoratingStationAndAddingFoodWakesHim()
        {
            var play = new Play();
            play.ToKitchen();
            // 200 untouched frames must bring the sleep loop, and a drag onto him must switch to
            // the wake label within 2 frames.
            play.Frames(200);
            Assert.Equal("boffoIdleSleepLoop", play.Game.Boffo.AnimationsClip.CurrentLabel);
            play.Drag(86, 290, 240, 200, 12);
            play.Frames(2);
            Assert.Equal("boffoIdleSleepWake", play.Game.Boffo.AnimationsClip.CurrentLabel);

            // Three stations on and 60 frames later, the clap clip must have been logged.
            play.NextStation(3);
            play.Frames(60);

            Assert.Contains("clip boffo boffoIdleClap", play.Output);
        }
    }
}
