using System.Reflection;
using Microsoft.Xna.Framework.Audio;
using Parasitus;
using Rennovia;
using Xunit;

namespace ParasitusTests
{
    /// <summary>
    /// The "Game" collection shares one GameHost, and xUnit runs its tests one at a time.
    /// </summary>
    [Collection("Game")]
    public class BossTests
    {
        private readonly GameHost host;

        public BossTests(GameHost host)
        {
            this.host = host;
        }

        private static string Music()
        {
            // Reads the private static bgm cue by reflection.
            return ((Cue)typeof(SoundEngine).GetField("bgm", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Name;
        }

        /// <summary>
        /// Walking into the boss arena locks it and wakes the boss (anxious music, then the battle theme and
        /// its attacks); it dies from hits, and its death leads where it should: the next stage after
        /// the stage-clear screen, or back to the menu at the end of the trial.
        /// </summary>
        [Theory]
        [InlineData("Intro", "IntroBoss", "Doppelganger", false, "Tower", 640, 640)]
        [InlineData("Intro", "IntroBoss", "Doppelganger", true, "MainMenu", 640, 640)]
        [InlineData("Tower", "TowerBoss", "Behemoth", false, "Castle", 500, 380)]
        [InlineData("Castle", "CastleBoss", "Leviathan", false, "Mountain", 500, 500)]
        [InlineData("Mountain", "MountainBoss", "Rodan", false, "Factory", 480, 480)]
        [InlineData("Factory", "FactoryBoss", "Bateman", false, "CutsceneEnding", 520, 520)]
        public void BossDeathLeadsOn(string stage, string map, string boss, bool trial, string next, float near, float nearer)
        {
            using (Arena arena = new Arena(host, stage, map, trial))
            {
                BipedalEnemy enemy = arena.Enemy<BipedalEnemy>(e => e.GetType().Name == boss);
                Assert.False(host.Run(() => enemy.IsActive));
                // Taken before the hero enters, to check the music that plays before the fight.
                string anxious = host.Run(() => Music());
                arena.PlaceHero(192);
                // Standing at x 192 must close the blockade and wake the boss within 60 frames.
                Assert.True(arena.Run(60, () => arena.Layer.BlockadeEnabled && enemy.IsActive), boss + " not woken by the arena");

                // close in (crossing the arena and coming back, for the Behemoth's entrance) and strike first (waking the Leviathan's statue)
                arena.PlaceHero(near);
                arena.Run(30, () => false);
                arena.PlaceHero(nearer);
                // One point of damage is enough for a first strike.
                host.Run(() => enemy.TakeDamage(arena.Hero, 1, false));
                int opening = host.Run(() => enemy.AI.State);
                // The fight counts as begun once the AI leaves its opening state and the battle
                // theme plays.
                Assert.True(arena.Run(2400, () => enemy.AI.State != opening && Music() == "para_danceatdawn"), boss + " never started fighting");
                // Bateman is left out of the anxiety-music check.
                if (boss != "Bateman")
                    Assert.Equal("para_anxiety", anxious);

                Assert.True(arena.Kill(enemy, 5, 6000), boss + " did not die and fade out");
                // In trial the stage itself changes; in the full game the next stage is pending
                // behind the stage-clear overlay.
                Assert.True(host.FramesUntil(() => trial ? arena.Screen.CurrentStage.Name == next
                    : (string)MenuDriver.Field(arena.Screen, "nextStageName") == next && MenuDriver.Overlay(arena.Screen) is StageClearScreen, 300));
            }
        }
    }
}
