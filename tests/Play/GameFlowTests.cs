/*
 * Drives whole play sessions through the shared host: a new game and its cutscene, pausing behind
 * the main menu, clearing a stage through the results and initials screens, and which stage a save
 * unlocks. Each test begins from the main menu, changes game state inside host.Run, and waits on
 * the game with FramesUntil and a frame cap rather than fixed delays. Every test ends in a finally
 * block that returns to the main menu through PlayDriver. The tests that touch save data or score
 * tables also clear or restore them there, so the next test starts from the same menu and saves.
 */
using System.Collections.Generic;
using System.Linq;
using Parasitus;
using Rennovia;
using Xunit;

namespace ParasitusTests
{
    [Collection("Game")]
    public class GameFlowTests
    {
        private readonly GameHost host;

        public GameFlowTests(GameHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Read on each use, so it follows whatever GameScreen the game holds at that moment.
        /// </summary>
        private GameScreen Screen { get { return host.Game.GameScreen; } }

        [Fact]
        public void NewGamePlaysTheIntroCutsceneThenPutsTheHeroOnTheFirstMapsFloor()
        {
            MenuDriver.WaitForMainMenu(host);
            try
            {
                // A new game goes through StartNewGame rather than StartStage; the two frames
                // after it let the stage change take effect before it is checked.
                host.Run(() => Screen.StartNewGame());
                host.Frames(2);
                host.Run(() =>
                {
                    Assert.Equal("CutsceneIntro", Screen.CurrentStage.Name);
                    Assert.Equal(GameMode.Playing, Screen.GameMode);
                    Assert.Null(MenuDriver.Overlay(Screen));
                    // The save already points at the new-game stage while the intro cutscene
                    // plays.
                    Assert.Equal(GameConfig.sNewGameStage, Screen.SaveGameSystem.GetStartStage().Name);
                });

                // what skipping or finishing the cutscene does
                host.Run(() => GameScreen.ChangeStage("Intro", false));
                // Up to 600 frames for the map to load and the layer to run unpaused with a hero
                // in it.
                Assert.True(host.FramesUntil(() => PlayDriver.Playable(host), 600));
                // The extra 20 frames give the hero time to settle on the floor before OnGround is
                // checked.
                host.Frames(20);
                host.Run(() =>
                {
                    ObjectLayer layer = Screen.ObjectLayer;
                    Assert.Equal("Intro", Screen.CurrentStage.Name);
                    Assert.Equal(Screen.CurrentStage.DefaultLevel, layer.CurrentMap.Name);
                    BasicHero hero = Assert.IsType<Ninja>(Assert.Single(layer.Heroes));
                    Assert.True(hero.OnGround);
                    // Ties the ground contact to a collision object of the current map, not just
                    // any object.
                    Assert.Contains(hero.BodyMask.TerrainObject.Collisions.BottomObject, layer.CurrentMap.CollisionObjects);
                    Assert.Equal(BasicHero.DefaultLives, hero.Lives);
                });
            }
            finally
            {
                PlayDriver.BackToMainMenu(host);
            }
        }

        [Fact]
        public void ExitPausesTheGameBehindTheMainMenuAndReturnToGameResumesIt()
        {
            BasicHero hero = PlayDriver.StartStage(host, "Intro");
            ActionInput right = hero.Controls.Keys("Right");
            try
            {
                // a few seconds into the stage, as a player would be
                double start = host.Run(() => TimeHelper.GameTime.TotalGameTime.TotalMilliseconds);
                // Waits until game time is 3.5 seconds past the start, e.g. start 1200 ms means
                // waiting for more than 4700 ms, for at most 2000 frames.
                Assert.True(host.FramesUntil(() => TimeHelper.GameTime.TotalGameTime.TotalMilliseconds > start + 3500, 2000));

                // Exit during play opens the main menu as an overlay that offers Return to Game.
                MenuDriver.Press(host, "Exit");
                Assert.Contains("Return to Game", MenuDriver.Entries(Assert.IsType<MainMenuScreen>(MenuDriver.Overlay(Screen))));
                float x = host.Run(() => hero.PosX);
                // Right stays held from here to the finally block; while the menu is up, ten
                // frames must leave PosX unchanged, showing play is paused.
                host.Run(() => right.FeedInput());
                host.Frames(10);
                Assert.Equal(x, host.Run(() => hero.PosX));

                // With Right still held, the hero must be further right ten frames after the menu
                // closes.
                MenuDriver.Choose(host, "Return to Game");
                Assert.Null(MenuDriver.Overlay(Screen));
                host.Frames(10);
                Assert.True(host.Run(() => hero.PosX) > x);
            }
            finally
            {
                // Releasing Right here keeps it from staying held into the next test even when an
                // assert has failed.
                host.Run(() => right.UnfeedInput());
                PlayDriver.BackToMainMenu(host);
            }
        }

        /// <summary>
        /// A boss's death: full game straight on to the next stage, trial back to the menu.
        /// Either way the results, the initials and the save come first.
        /// </summary>
        [Theory]
        [InlineData("Tower", 5, "Tower", 5)]
        [InlineData("gotomainmenu", 1, "MainMenu", 3)]
        public void ClearingAStageRecordsTheScoreAndSavesSoContinueStartsAfterIt(string next, int lives, string reached, int livesAfter)
        {
            // The first row clears to Tower in a full game with 5 lives and expects 5 on Tower;
            // the second sends the game to the main menu with 1 life and expects 3 after
            // continuing, so that count is not carried over the menu.
            MenuDriver.WaitForMainMenu(host);
            HighScoreTable table = null;
            List<HighScoreTable.HighScore> scores = null;
            try
            {
                // NewGame first, so the start stage checked later comes only from this clear.
                host.Run(() => Screen.SaveGameSystem.NewGame());
                BasicHero hero = PlayDriver.StartStage(host, "Intro");
                host.Run(() =>
                {
                    Screen.HighScoreSystem.CheckLoadTables();
                    // The current stage's table and a copy of its entries are kept so the finally
                    // block can put the scores back.
                    table = Screen.HighScoreSystem.scoreTables[Screen.HighScoreSystem.GetCurrentStageTableIndex()];
                    scores = table.scores.ToList();
                    hero.Lives = lives;
                    // 900000 has to place first for the scores[0] checks below to pass.
                    hero.AddScore(900000);
                    GameScreen.ChangeStage(next);
                });
                host.Frames(2);
                Assert.IsType<StageClearScreen>(MenuDriver.Overlay(Screen));
                // The save already names Tower as the start stage while the results overlay is
                // still showing.
                Assert.Equal("Tower", host.Run(() => Screen.SaveGameSystem.GetStartStage().Name));

                // Presses are sent only once the initials screen has set DelayTime and game time
                // has passed it.
                Assert.True(host.FramesUntil(() => MenuDriver.Overlay(Screen) is HighScoreScreen entry && entry.DelayTime > 0
                    && TimeHelper.GameTime.TotalGameTime.TotalMilliseconds > entry.DelayTime, 1200));
                // One letter per pass: A with no move, then one Down to B, then one more to C; ABC
                // at the end means each letter's choice starts from the one before it.
                foreach (int downs in new[] { 0, 1, 1 })
                {
                    for (int i = 0; i < downs; i++)
                        MenuDriver.Press(host, "Down");
                    MenuDriver.Press(host, "Confirm");
                }
                Assert.Equal("ABC", host.Run(() => table.scores[0].Player));
                Assert.Equal(900000, host.Run(() => table.scores[0].Score));

                // Waits up to 1200 frames for the expected stage and for any map switch to finish.
                Assert.True(host.FramesUntil(() => Screen.CurrentStage.Name == reached && !Screen.ObjectLayer.SwitchingMap, 1200));
                if (reached == "MainMenu")
                {
                    MenuDriver.WaitForMainMenu(host);
                    // On the trial path, continuing from the menu must load the saved start stage,
                    // Tower.
                    host.Run(() => Screen.ContinueGame(false));
                }
                Assert.True(host.FramesUntil(() => PlayDriver.Playable(host), 600));
                host.Run(() =>
                {
                    Assert.Equal("Tower", Screen.CurrentStage.Name);
                    Assert.Equal(livesAfter, Screen.ObjectLayer.Heroes[0].Lives);
                });
            }
            finally
            {
                host.Run(() =>
                {
                    if (scores != null)
                    {
                        table.scores.Clear();
                        table.scores.AddRange(scores);
                        // Restoring the copied entries and saving puts the score table on disk
                        // back as it was.
                        host.Game.RequestStorageDeviceAsync(Screen.HighScoreSystem.Save, true);
                    }
                    Screen.SaveGameSystem.ClearSavedData();
                });
                PlayDriver.BackToMainMenu(host);
            }
        }

        [Fact]
        public void SavingUnlocksTheBeatenStageAndThoseBeforeItButNeverFromAStageThatCannotUnlock()
        {
            MenuDriver.WaitForMainMenu(host);
            try
            {
                // NewGame first, so unlocks come only from the two saves below.
                host.Run(() => Screen.SaveGameSystem.NewGame());
                PlayDriver.StartStage(host, "Tutorial");
                host.Run(() =>
                {
                    // Saving while in Tutorial leaves the start stage at Intro, so Tutorial
                    // unlocks nothing.
                    Screen.SaveGameSystem.SaveGame();
                    Assert.Equal("Intro", Screen.SaveGameSystem.GetStartStage().Name);
                });
                PlayDriver.BackToMainMenu(host);

                PlayDriver.StartStage(host, "Castle");
                host.Run(() =>
                {
                    // Saving in Castle moves the start stage on to Mountain and also unlocks
                    // Tower, a stage before it.
                    Screen.SaveGameSystem.SaveGame();
                    Assert.Equal("Mountain", Screen.SaveGameSystem.GetStartStage().Name);
                    Assert.True(Screen.SaveGameSystem.IsStageUnlocked("Tower"));
                });
            }
            finally
            {
                host.Run(() => Screen.SaveGameSystem.ClearSavedData());
                PlayDriver.BackToMainMenu(host);
            }
        }
    }
}
