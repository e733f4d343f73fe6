/*
 * Drives the first stage's prompts through the shared game host and checks them against the
 * scene's state. StartIntroStage waits out any earlier title card before starting "Intro", GoTo
 * switches map and waits for the switch to settle, and WaitForCaption polls the caption together
 * with the cinematic bars. Each test returns to the main menu in its finally block, so the next
 * test in the Game collection starts from the same point.
 */
using Parasitus;
using Rennovia;
using Xunit;

namespace ParasitusTests
{
    [Collection("Game")]
    public class PromptTests
    {
        private readonly GameHost host;

        public PromptTests(GameHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Each getter reads through host.Game on every use, so it follows whatever screen, layer
        /// and first hero exist at that moment.
        /// </summary>
        private GameScreen Screen { get { return host.Game.GameScreen; } }
        private ObjectLayer Layer { get { return host.Game.GameScreen.ObjectLayer; } }
        private BasicHero Hero { get { return (BasicHero)Layer.Heroes[0]; } }

        private Title Title { get { return SceneSteps.Field<Title>(Layer, "title"); } }

        /// <summary>
        /// Starts the first stage once any earlier title card is gone; the stage's own title card then locks the hero's controls
        /// </summary>
        private void StartIntroStage()
        {
            // Waits up to 600 steps, ten seconds of game time at the default step, for the
            // previous card's activating flag to clear.
            Assert.True(SceneSteps.Until(host, () => !SceneSteps.Field<bool>(Title, "activating"), 600));
            host.Run(() =>
            {
                Screen.StartStage("Intro");
                // Set in the same host.Run as StartStage, so the multiplier is in place before the
                // first step.
                Layer.TimeMultiplier = 3;
            });
            SceneSteps.Run(host, 2);
        }

        private void GoTo(string map)
        {
            host.Run(() => Layer.SetCurrentMap(Screen.CurrentStage.GetLevelSpawn(map), map, true));
            // The switch is done only once the layer reports the new map and is no longer
            // switching; ten steps is the limit.
            Assert.True(SceneSteps.Until(host, () => Layer.CurrentMap.Name == map && !Layer.SwitchingMap, 10));
        }

        private void WaitForCaption(string caption, bool bars, int maxSteps)
        {
            // The caption is also the failure message, naming which prompt never appeared.
            Assert.True(SceneSteps.Until(host, () => SceneSteps.Caption(host) == caption && Layer.CinematicsOn == bars, maxSteps), caption);
        }

        [Fact]
        public void EachStageStartShowsTheStageTitleAndLaterMapsFadeInToCheckpointReached()
        {
            MenuDriver.WaitForMainMenu(host);
            try
            {
                // Read once, so the checks after the second start and the map change rely on the
                // title keeping this same tile.
                Tile title = SceneSteps.Field<Tile>(Title, "stageTile");
                // Started twice to show that the card and the control lock come back on a repeat
                // start, not only on the first.
                for (int start = 0; start < 2; start++)
                {
                    StartIntroStage();
                    Assert.True(SceneSteps.Until(host, () => title.Visible, 300));
                    Assert.True(Layer.CinematicsOn);
                    Assert.False(Hero.Controls.Enable);
                    Assert.True(SceneSteps.Until(host, () => Hero.Controls.Enable, 600));
                    Assert.False(title.Visible);
                    Assert.True(SceneSteps.Until(host, () => !Layer.CinematicsOn, 60));
                }

                GoTo("TrainRide");
                Assert.True(Screen.SceneManager.FadeOut.IsActive);
                WaitForCaption("Checkpoint Reached", true, 100);
                WaitForCaption("", false, 600);
                Assert.False(title.Visible);
                Assert.False(Screen.SceneManager.FadeOut.IsActive);
            }
            finally
            {
                SceneSteps.BackToMainMenu(host);
            }
        }

        [Fact]
        public void TrainWreckKnocksTheHeroDownThenHintsAtWallJumping()
        {
            MenuDriver.WaitForMainMenu(host);
            try
            {
                StartIntroStage();
                Assert.True(SceneSteps.Until(host, () => Hero.Controls.Enable, 600));

                GoTo("TrainWreck");
                // Arriving at TrainWreck leaves the hero down, with controls off and getting up
                // blocked, until both clear within 300 steps.
                Assert.False(Hero.Controls.Enable);
                Assert.True(Hero.BlockGettingUp);
                Assert.True(SceneSteps.Until(host, () => Hero.Controls.Enable, 300));
                Assert.False(Hero.BlockGettingUp);

                host.Run(() => Hero.Controls.Keys("Right").FeedInput());
                WaitForCaption("Walljump to", true, 300);
                WaitForCaption("scale terrain.", true, 300);
                WaitForCaption("", false, 300);
            }
            finally
            {
                // Released here so a held Right does not carry over into the next test.
                host.Run(() => Hero.Controls.Keys("Right").UnfeedInput());
                SceneSteps.BackToMainMenu(host);
            }
        }
    }
}
