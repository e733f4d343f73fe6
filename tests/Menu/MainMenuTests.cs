/*
 * Tests the main menu of the shared game. It covers the trial menu's entries, the title heart
 * beating behind it, each entry's screen and the way back, saved settings, clearing saves, and the
 * menu without trial mode. Each test begins by waiting for the main menu. Most tests undo their
 * changes in finally, because the game, its static flags and its save folder are shared across the
 * collection. They restore HasSeenNagScreen, CurrentUnlockedCombo, rumble and trial mode, and a
 * stage started over the title is left through BackToMainMenu.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Parasitus;
using Rennovia;
using Xunit;
using ParasitusGame = Parasitus.Parasitus;

namespace ParasitusTests
{
    [Collection("Game")]
    public class MainMenuTests
    {
        private readonly GameHost host;

        public MainMenuTests(GameHost host)
        {
            this.host = host;
        }

        [Fact]
        public void GameStartsAtTheTrialMainMenu()
        {
            MainMenuScreen menu = MenuDriver.WaitForMainMenu(host);

            // Assert.Equal compares the sequences, so the order of entries matters as well as
            // their names.
            Assert.Equal(new[] { "Trial Game", "Controls / Help", "High Scores", "Settings", "Buy Full Game", "Exit" }, MenuDriver.Entries(menu));
        }

        [Fact]
        public void TitleHeartBeatsBehindTheMainMenuAndGoesWithItWhenAStageLoads()
        {
            MenuDriver.WaitForMainMenu(host);
            GameScreen screen = host.Game.GameScreen;
            TweenActor heart = (TweenActor)host.Run(() => screen.SceneManager.FindLayer("Heart", true));
            // The title screen and its white panel are read by field name from the game screen.
            Tile panel = SceneSteps.Field<Tile>(SceneSteps.Field<object>(screen, "titleScreen"), "white");
            Assert.Contains(heart, screen.SceneManager.Layers);
            Assert.Contains(panel, screen.ObjectLayer.TileLayer.Tiles);
            Vector2 scale = heart.Limbs[0].Scale;
            // The heart's scale is captured first, then up to 60 frames are allowed for it to
            // change, which shows the heart is beating.
            Assert.True(SceneSteps.Until(host, () => heart.Limbs[0].Scale != scale, 60));

            try
            {
                host.Run(() => screen.StartStage("Intro"));
                SceneSteps.Run(host, 2);
                Assert.DoesNotContain(heart, screen.SceneManager.Layers);
                Assert.DoesNotContain(panel, screen.ObjectLayer.TileLayer.Tiles);
            }
            finally
            {
                SceneSteps.BackToMainMenu(host);
            }
            // Looked up by name rather than by the old reference, since only the presence of a
            // Heart layer after returning is checked.
            Assert.NotNull(host.Run(() => screen.SceneManager.FindLayer("Heart", true)));
        }

        [Fact]
        public void EveryEntryOpensItsScreenAndBackReturns()
        {
            MainMenuScreen menu = MenuDriver.WaitForMainMenu(host);
            bool seenNag = ParasitusGame.HasSeenNagScreen;
            try
            {
                // Cleared so that Exit shows the end-of-trial screen. The saved value is put back
                // in finally.
                ParasitusGame.HasSeenNagScreen = false;
                MenuDriver.Choose(host, "Exit");
                Assert.IsType<EndTrialScreen>(MenuDriver.Overlay(menu));
                Assert.Equal(new[] { "Buy Game", "Quit" }, MenuDriver.Entries(MenuDriver.Overlay(menu)));
                MenuDriver.Press(host, "Cancel");
                Assert.Null(MenuDriver.Overlay(menu));

                MenuDriver.Choose(host, "Trial Game");
                Assert.IsType<ChooseDifficultyScreen>(MenuDriver.Overlay(menu));
                MenuDriver.Press(host, "Cancel");
                Assert.Null(MenuDriver.Overlay(menu));

                MenuDriver.Choose(host, "Buy Full Game");
                Assert.Equal(new[] { "Buy Game", "Return" }, MenuDriver.Entries(MenuDriver.Overlay(menu)));
                // This screen is left through its Return entry rather than Cancel.
                MenuDriver.Choose(host, "Return");
                Assert.Null(MenuDriver.Overlay(menu));

                MenuDriver.Choose(host, "High Scores");
                Assert.IsType<HighScoreScreen>(MenuDriver.Overlay(menu));
                MenuDriver.Press(host, "Cancel");
                Assert.Null(MenuDriver.Overlay(menu));

                MenuDriver.Choose(host, "Settings");
                MenuDriver.Choose(host, "Back");
                Assert.Null(MenuDriver.Overlay(menu));
            }
            finally
            {
                ParasitusGame.HasSeenNagScreen = seenNag;
            }
        }

        [Fact]
        public void ControlsHelpShowsTheLayoutAndOnceAComboIsUnlockedTheMoves()
        {
            MainMenuScreen menu = MenuDriver.WaitForMainMenu(host);
            try
            {
                MenuDriver.Choose(host, "Controls / Help");
                Screen help = MenuDriver.Overlay(menu);
                Assert.Equal(new[] { "Controls", "Back" }, MenuDriver.Entries(help));
                MenuDriver.Choose(host, "Controls");
                Assert.IsType<ControllerHelpScreen>(MenuDriver.Overlay(help));
                MenuDriver.Press(host, "Cancel");
                MenuDriver.Choose(host, "Back");
                Assert.Null(MenuDriver.Overlay(menu));

                // A combo above zero is what this test relies on for a Moveset entry under
                // Controls / Help. It is reset to 0 in finally.
                ParasitusGame.CurrentUnlockedCombo = 2;
                MenuDriver.Choose(host, "Controls / Help");
                help = MenuDriver.Overlay(menu);
                MenuDriver.Choose(host, "Moveset");
                Assert.IsType<UnlockedMovesScreen>(MenuDriver.Overlay(help));
                // The first Cancel closes the moves screen and the second closes the help menu.
                MenuDriver.Press(host, "Cancel");
                Assert.Null(MenuDriver.Overlay(help));
                MenuDriver.Press(host, "Cancel");
                Assert.Null(MenuDriver.Overlay(menu));
            }
            finally
            {
                ParasitusGame.CurrentUnlockedCombo = 0;
            }
        }

        [Fact]
        public void HighScoresBrowseTheStagesOverTheBackdrop()
        {
            MainMenuScreen menu = MenuDriver.WaitForMainMenu(host);
            GameStage backdrop = host.Game.GameScreen.CurrentStage;
            ObjectLayer layer = host.Game.GameScreen.ObjectLayer;

            MenuDriver.Choose(host, "High Scores");
            host.Frames(40);
            MenuDriver.Press(host, "Right");
            // Right and Left move the backdrop between the current stage's first two maps. Each
            // move is given up to 300 frames.
            Assert.True(host.FramesUntil(() => layer.CurrentMap.Name == backdrop.MapNameList[1], 300));
            MenuDriver.Press(host, "Left");
            Assert.True(host.FramesUntil(() => layer.CurrentMap.Name == backdrop.MapNameList[0], 300));
            MenuDriver.Press(host, "Cancel");
            Assert.Null(MenuDriver.Overlay(menu));
        }

        [Fact]
        public void SettingsAreSavedForTheNextRun()
        {
            MainMenuScreen menu = MenuDriver.WaitForMainMenu(host);
            try
            {
                MenuDriver.Choose(host, "Settings");
                MenuDriver.Choose(host, "Rumble Settings");
                MenuDriver.Choose(host, "Rumble Off");
                MenuDriver.Choose(host, "Graphics Settings");
                MenuDriver.Choose(host, "Vertical Sync On");
                // Turning vertical sync on is expected to set the present interval to One.
                Assert.Equal(PresentInterval.One, host.Game.GraphicsDevice.PresentationParameters.PresentationInterval);

                host.Run(() =>
                {
                    // The in-memory settings are overwritten and then read back from storage, so
                    // the assertions below pass only if the menu choices were saved.
                    RennoviaSettings.Input.Rumble = true;
                    RennoviaSettings.Display.VSync = false;
                    host.Game.RequestStorageDeviceAsync(new SaveGameSystem(host.Game).AsyncReadSaveGames, true);
                });
                Assert.False(RennoviaSettings.Input.Rumble);
                Assert.True(RennoviaSettings.Display.VSync);

                // Vertical sync is turned back off through the menu. Rumble is turned back on, and
                // saved, in finally.
                MenuDriver.Choose(host, "Graphics Settings");
                MenuDriver.Choose(host, "Vertical Sync Off");
                MenuDriver.Choose(host, "Back");
                Assert.Null(MenuDriver.Overlay(menu));
            }
            finally
            {
                host.Run(() =>
                {
                    RennoviaSettings.Input.Rumble = true;
                    // Saved as well, so the settings file also holds rumble on for later runs.
                    host.Game.GameScreen.SaveGameSystem.SaveSettings();
                });
            }
        }

        [Fact]
        public void ClearSaveDataDeletesTheSavesAndUnlocks()
        {
            MainMenuScreen menu = MenuDriver.WaitForMainMenu(host);
            // The game saves under a Parasitus folder inside the host's temp save directory.
            string folder = Path.Combine(host.SaveDirectory, "Parasitus");
            host.Run(() => host.Game.GameScreen.SaveGameSystem.NewGame());
            // Set directly so the test can check that clearing resets it to 0.
            ParasitusGame.CurrentUnlockedCombo = 2;
            Assert.True(File.Exists(Path.Combine(folder, "savgam_1p.sav")));

            MenuDriver.Choose(host, "Settings");
            MenuDriver.Choose(host, "Clear Save Data");
            MenuDriver.Choose(host, "Yes - Clear ALL save games and unlocks!");
            Assert.False(File.Exists(Path.Combine(folder, "savgam_1p.sav")));
            Assert.Equal(0, ParasitusGame.CurrentUnlockedCombo);
            Assert.True(host.Run(() => !host.Game.GameScreen.SaveGameSystem.HasOnePlayerSave));

            MenuDriver.Choose(host, "Back");
            Assert.Null(MenuDriver.Overlay(menu));
        }

        [Fact]
        public void OnlyTheTrialOffersToBuyTheGame()
        {
            MainMenuScreen menu = MenuDriver.WaitForMainMenu(host);
            try
            {
                Guide.SimulateTrialMode = false;
                // One frame runs before the entries are read, for the menu to reflect the change.
                host.Frames(1);
                Assert.Equal(new[] { "1P Game", "Controls / Help", "High Scores", "Settings", "Exit" }, MenuDriver.Entries(menu));

                // Reopening the menu checks that a newly built menu also leaves out the buy entry.
                host.Run(() => host.Game.GameScreen.CancelMenu());
                Assert.DoesNotContain("Buy Full Game", MenuDriver.Entries(MenuDriver.WaitForMainMenu(host)));
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                // Trial mode is restored and the menu reopened, so later tests get the trial menu.
                // The check after finally confirms the buy entry is back.
                host.Run(() => host.Game.GameScreen.CancelMenu());
            }
            Assert.Contains("Buy Full Game", MenuDriver.Entries(MenuDriver.WaitForMainMenu(host)));
        }
    }
}
