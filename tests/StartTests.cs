/*
 * Checks that the splash gives way to a ready game screen, and that GameConfig's startup stage and
 * level file take effect only outside trial mode. StartAgain clears the screen's private
 * initialized flag and runs two frames, so the startup is redone with the current settings.
 */
using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;
using Parasitus;
using Xunit;

namespace ParasitusTests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameHost host;

        public StartTests(GameHost host)
        {
            this.host = host;
        }

        [Fact]
        public void SplashHandsOverToTheGameScreen()
        {
            // Waits up to 600 frames for the screen to exist and report ready.
            Assert.True(host.FramesUntil(() => host.Game.GameScreen != null && host.Game.GameScreen.IsReady, 600));
        }

        /// <summary>
        /// Runs the game screen's first update again, where GameConfig's StartupOverride is read
        /// </summary>
        private void StartAgain(GameScreen screen)
        {
            host.Run(() => typeof(GameScreen).GetField("initialized", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(screen, false));
            host.Frames(2);
        }

        [Fact]
        public void StartupOverrideStartsTheMapItNamesInTheFullGameOnly()
        {
            MenuDriver.WaitForMainMenu(host);
            GameScreen screen = host.Game.GameScreen;
            try
            {
                GameConfig.sStartupStage = "CutsceneEnding";
                GameConfig.sStartupLevelFile = "Ending1.xml";
                StartAgain(screen);
                // Still in trial mode here, so the override is ignored and the main menu comes up.
                Assert.Equal("MainMenu", screen.CurrentStage.Name);
                Assert.IsType<MainMenuScreen>(MenuDriver.Overlay(screen));

                Guide.SimulateTrialMode = false;
                StartAgain(screen);
                Assert.Equal("CutsceneEnding", screen.CurrentStage.Name);
                // The map name is the level file's name without ".xml".
                Assert.Equal("Ending1", screen.ObjectLayer.CurrentMap.Name);
            }
            finally
            {
                GameConfig.sStartupStage = GameConfig.sStartupLevelFile = "";
                Guide.SimulateTrialMode = true;
                SceneSteps.BackToMainMenu(host);
            }
        }
    }
}
