using App1.Core;
using Xunit;

namespace App1.Tests
{
    // One test a job (../shared/jobs.md), driven by frames and touches as a player drives the game.
    public class JobTests
    {
        [Fact]
        public void J1_IntroPlaysThenTheTitleShows()
        {
            var play = new Play();
            Assert.IsType<IntroScene>(play.App.CurrentScene);
            Assert.Contains("sound sfx.splash", play.Output);
            Assert.Contains("clip loopy", play.Output);

            play.Frames(125);

            Assert.IsType<TitleScene>(play.App.CurrentScene);
        }
    }
}
