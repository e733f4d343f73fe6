/*
 * Plays the scripted intro and ending through SceneSteps and checks the order of maps and captions
 * they show, skipping with Escape, and where each one ends. Record is called on every step of a
 * wait. It appends a map or caption only when it differs from the last one noted, so the lists
 * hold each scene once and in order, and it reports when a stage and map are reached. The lists
 * are instance fields, and xUnit builds a new instance for each test, so every test starts with
 * empty lists. Each test goes back to the main menu in a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Parasitus;
using Rennovia;
using Xunit;
using ParasitusGame = Parasitus.Parasitus;

namespace ParasitusTests
{
    [Collection("Game")]
    public class CutsceneTests
    {
        private readonly GameHost host;
        private readonly List<string> maps = new List<string>();
        private readonly List<string> captions = new List<string>();

        public CutsceneTests(GameHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Notes each new map and caption; true once the given stage and map are up.
        /// </summary>
        private bool Record(string stage, string map)
        {
            ObjectLayer layer = host.Game.GameScreen.ObjectLayer;
            string caption = SceneSteps.Caption(host);
            // Nothing is noted while the map is switching, so a half-loaded map never enters the
            // list.
            if (layer.SwitchingMap)
                return false;
            if (maps.LastOrDefault() != layer.CurrentMap.Name)
                maps.Add(layer.CurrentMap.Name);
            // An empty caption means none is showing and is not recorded.
            if (caption != "" && captions.LastOrDefault() != caption)
                captions.Add(caption);
            return host.Game.GameScreen.CurrentStage.Name == stage && layer.CurrentMap.Name == map;
        }

        [Fact]
        public void IntroCutscenePlaysItsScenesUnderCaptionsAndBarsThenStartsTheIntroStage()
        {
            MenuDriver.WaitForMainMenu(host);
            ObjectLayer layer = host.Game.GameScreen.ObjectLayer;
            bool bars = false;
            try
            {
                host.Run(() =>
                {
                    host.Game.GameScreen.StartStage("CutsceneIntro");
                    // Three times game speed shortens the cutscene; the wait below is capped at
                    // 4000 steps.
                    layer.TimeMultiplier = 3;
                });
                Assert.True(SceneSteps.Until(host, () =>
                {
                    // bars stays true once cinematic bars have been seen on any step.
                    bars |= layer.CinematicsOn;
                    return Record("Intro", "TownEntrance");
                }, 4000));

                Assert.Equal(new[] { "CityShort", "CityFringes", "CityOutskirts", "CityScroll", "TowerMeteor", "MountainMeteor",
                    "FactoryMeteor", "TimeTrip", "TownEntrance" }, maps);
                Assert.Equal(new[] { "21XX", "1897", "1944", "1999" }, captions.Take(4));
                // At least one caption must be a number below 2100.
                Assert.Contains(captions, caption => int.TryParse(caption, out int year) && year < 2100);
                Assert.True(bars);
                // Once the intro stage is up, the caption is cleared and heroes are present.
                Assert.Equal("", SceneSteps.Caption(host));
                Assert.NotEmpty(layer.Heroes);
            }
            finally
            {
                SceneSteps.BackToMainMenu(host);
            }
        }

        [Fact]
        public void EscapeSkipsTheIntroCutsceneToTheIntroStage()
        {
            MenuDriver.WaitForMainMenu(host);
            GameScreen screen = host.Game.GameScreen;
            ObjectLayer layer = screen.ObjectLayer;
            try
            {
                host.Run(() => screen.StartStage("CutsceneIntro"));
                // Waits for the first scene, then lets it run 60 steps before skipping.
                Assert.True(SceneSteps.Until(host, () => Record("CutsceneIntro", "CityShort"), 60));
                SceneSteps.Run(host, 60);

                // Escape is held for six steps and then released; by then the stage must already
                // be Intro.
                SceneSteps.Key(Keys.Escape, true);
                SceneSteps.Run(host, 6);
                SceneSteps.Key(Keys.Escape, false);
                Assert.Equal("Intro", screen.CurrentStage.Name);
                Assert.True(SceneSteps.Until(host, () => Record("Intro", "TownEntrance"), 60));
                SceneSteps.Run(host, 30);
                // Skipping leaves no menu overlay and the layer unpaused.
                Assert.Null(MenuDriver.Overlay(screen));
                Assert.False(layer.Paused);
            }
            finally
            {
                // Released again so a failed assert does not leave Escape held for the next test.
                SceneSteps.Key(Keys.Escape, false);
                SceneSteps.BackToMainMenu(host);
            }
        }

        [Fact]
        public void EndingRollsTheCreditsThenWhileTheTrooperIsLockedTheLarvaeHintThenTheMainMenu()
        {
            MenuDriver.WaitForMainMenu(host);
            GameScreen screen = host.Game.GameScreen;
            ObjectLayer layer = screen.ObjectLayer;
            HashSet<string> actors = new HashSet<string>();
            // The larvae hint is expected only while the trooper is locked, so the test requires
            // it locked at the start.
            Assert.False(ParasitusGame.UnlockedTrooper);
            try
            {
                host.Run(() => screen.StartStage("CutsceneEnding"));
                Assert.True(SceneSteps.Until(host, () =>
                {
                    // Hero type names from every step are gathered, so Ninja and Trooper each have
                    // to appear at some point.
                    actors.UnionWith(layer.Heroes.Select(h => h.GetType().Name));
                    return Record("MainMenu", "MenuIntro");
                }, 3000, 50));

                Assert.Equal(new[] { "Ending1", "Ending2", "Ending3", "Ending4", "WormEnding1", "MenuIntro" }, maps);
                Assert.Subset(new HashSet<string>(captions), new HashSet<string> { "Game Design", "Programmer", "Pixel Art", "Special Thanks",
                    "and you", "Hunt the 2 Larvae", "To Unlock trooper" });
                Assert.Equal(new HashSet<string> { "Ninja", "Trooper" }, actors);
                // Two more steps run before the main menu overlay and GameMode.None are checked.
                SceneSteps.Run(host, 2);
                Assert.IsType<MainMenuScreen>(MenuDriver.Overlay(screen));
                Assert.Equal(GameMode.None, screen.GameMode);
            }
            finally
            {
                SceneSteps.BackToMainMenu(host);
            }
        }
    }
}
