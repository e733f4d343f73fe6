/*
 * Runs out the trial event's timer in the first stage and checks both outcomes. In trial mode a
 * purchase screen pauses play, and its yes leaves the game in trial mode with the same screen
 * still up. A bought game keeps playing "Intro" with no overlay. Each test restores the flags it
 * changes and returns to the main menu.
 */
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;
using Parasitus;
using Rennovia;
using Xunit;
using ParasitusGame = Parasitus.Parasitus;

namespace ParasitusTests
{
    [Collection("Game")]
    public class TrialTests
    {
        private readonly GameHost host;

        public TrialTests(GameHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Starts the first stage, plays past its title card, then runs out the trial event's four-minute timer at once
        /// </summary>
        private void PlayUntilTheTrialTimeRunsOut(bool bought)
        {
            GameScreen screen = host.Game.GameScreen;
            host.Run(() => screen.StartStage("Intro"));
            TrialCutEvent trialCut = null;
            // The assignment inside the condition keeps the event once the screen has created it,
            // within 60 steps.
            Assert.True(SceneSteps.Until(host, () => (trialCut = SceneSteps.Field<TrialCutEvent>(screen, "trialCutEvent")) != null, 60));
            Assert.True(SceneSteps.Until(host, () => !SceneSteps.Field<bool>(SceneSteps.Field<Title>(screen.ObjectLayer, "title"), "activating"), 600));
            Assert.True(screen.ObjectLayer.Heroes[0].Controls.Enable);
            Assert.Null(MenuDriver.Overlay(screen));

            // Set before the timer fires, so the trial check sees the mode under test.
            Guide.SimulateTrialMode = !bought;
            // A due time of zero with an infinite period makes the timer's callback run once,
            // straight away, on a pool thread outside the game's steps. Hence the real-time wait
            // of up to five seconds for its flag, then two steps for the game to act on it.
            SceneSteps.Field<Timer>(trialCut, "timer").Change(0, Timeout.Infinite);
            Assert.True(SpinWait.SpinUntil(() => SceneSteps.Field<bool>(trialCut, "finalTriggered"), 5000));
            SceneSteps.Run(host, 2);
        }

        [Fact]
        public void TrialTimeLimitPausesPlayForThePurchaseScreenWhoseYesBuysNothing()
        {
            MenuDriver.WaitForMainMenu(host);
            GameScreen screen = host.Game.GameScreen;
            // Saved so the finally block can undo the purchase flag that choosing yes sets.
            bool showingBuy = ParasitusGame.IsShowingBuy;
            try
            {
                PlayUntilTheTrialTimeRunsOut(false);

                Screen buy = MenuDriver.Overlay(screen);
                Assert.IsType<BuyGameScreen>(buy);
                Assert.Equal(new[] { "yes :)", "no :(" }, MenuDriver.Entries(buy));
                Assert.True(screen.ObjectLayer.Paused);
                Assert.False(screen.ObjectLayer.Heroes[0].Controls.Enable);

                SceneSteps.Run(host, 100);
                MenuDriver.Choose(host, "yes :)");
                Assert.True(ParasitusGame.IsShowingBuy);
                Assert.True(Guide.IsTrialMode);
                Assert.Same(buy, MenuDriver.Overlay(screen));
            }
            finally
            {
                ParasitusGame.IsShowingBuy = showingBuy;
                SceneSteps.BackToMainMenu(host);
            }
        }

        [Fact]
        public void BoughtGamePlaysOnWhenTheTrialTimeRunsOut()
        {
            MenuDriver.WaitForMainMenu(host);
            GameScreen screen = host.Game.GameScreen;
            try
            {
                PlayUntilTheTrialTimeRunsOut(true);
                SceneSteps.Run(host, 30);

                Assert.Null(MenuDriver.Overlay(screen));
                Assert.False(screen.ObjectLayer.Paused);
                Assert.Equal("Intro", screen.CurrentStage.Name);
            }
            finally
            {
                // Put back to true rather than to a saved value, the same state StartTests
                // restores after it changes trial mode.
                Guide.SimulateTrialMode = true;
                SceneSteps.BackToMainMenu(host);
            }
        }
    }
}
