/*
 * Drives the shared game through three hazards: a pit, water and a breakable wall. Each test opens
 * an Arena on a named stage and map, and the using block disposes it even when an assertion
 * throws. Every read or write of game objects goes through host.Run so it happens on the game's
 * thread. Time moves only through FramesUntil and taps, and FramesUntil returns false after its
 * frame limit instead of waiting forever.
 */
using Microsoft.Xna.Framework;
using Parasitus;
using Rennovia;
using Xunit;

namespace ParasitusTests
{
    [Collection("Game")]
    public class HazardTests
    {
        private readonly GameHost host;

        public HazardTests(GameHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Falling into the skyway's gap kills the hero, who comes back at the map's spawn with a life less.
        /// </summary>
        [Fact]
        public void DeathPitKillsTheHeroAndRespawnsHimAtTheSpawn()
        {
            using (Arena arena = new Arena(host, "Castle", "Skyway1"))
            {
                // Read before the fall so the check after respawn can expect exactly one life
                // fewer.
                int lives = host.Run(() => arena.Hero.Lives);
                host.Run(() => arena.Hero.TeleportSpawn(new Vector2(1984, 200)));
                // Two bounded waits in turn: up to 300 frames for the death, then up to 900 more
                // for the respawn. Assert.True turns either timeout into a failure.
                Assert.True(host.FramesUntil(() => arena.Hero.IsDead, 300), "the hero did not die in the pit");
                Assert.True(host.FramesUntil(() => !arena.Hero.IsDead, 900));
                host.Run(() =>
                {
                    Assert.Equal(lives - 1, arena.Hero.Lives);
                    // The respawned x must lie within 40 units either side of the spawn's x; for
                    // example, a spawn at 100 accepts 60 to 140.
                    Assert.InRange(arena.Hero.PosX, arena.Layer.SpawnPoint.X - 40, arena.Layer.SpawnPoint.X + 40);
                });
            }
        }

        /// <summary>
        /// Running into the wreck's water splashes.
        /// </summary>
        [Fact]
        public void RunningIntoWaterSplashes()
        {
            using (Arena arena = new Arena(host, "Intro", "TrainWreck"))
            {
                host.Run(() => arena.Hero.TeleportSpawn(new Vector2(600, 240)));
                ActionInput right = host.Run(() => arena.Hero.Controls.Keys("right"));
                host.Run(() => right.FeedInput());
                // A splash counts only while the hero is touching water and nextSplashTime has
                // been set above zero.
                bool splashed = host.FramesUntil(() => arena.Hero.IsTouchingWater && arena.Hero.nextSplashTime > 0, 300);
                // Released before the assertion, so a failed splash can't leave the right key held
                // for later tests.
                host.Run(() => right.UnfeedInput());
                Assert.True(splashed, "the hero did not splash in the water");
            }
        }

        /// <summary>
        /// The sword's hits break the wall before the mountain's exit, and its terrain no longer stops the hero.
        /// </summary>
        [Fact]
        public void SwordHitsBreakTheMountainWall()
        {
            using (Arena arena = new Arena(host, "Mountain", "MountainPeak"))
            {
                RectangleTerrain wall = host.Run(() => (RectangleTerrain)arena.Layer.CurrentMap.FindObject("BreakableWall"));
                host.Run(() =>
                {
                    foreach (Character enemy in arena.Layer.Characters.FindAll(c => !c.IsHero))
                        enemy.Dispose();
                });
                arena.PlaceHero(2920);
                // At most 40 Fire taps, stopping as soon as the wall is no longer in the layer's
                // collision objects. The check runs on the game thread before every tap.
                for (int i = 0; i < 40 && host.Run(() => arena.Layer.Terrain.CollisionObjects.Contains(wall)); i++)
                    PlayDriver.Tap(host, arena.Hero, "Fire");
                Assert.False(host.Run(() => arena.Layer.Terrain.CollisionObjects.Contains(wall)), "the wall did not break");
            }
            // Checked after the Arena is disposed: by then the object layer must hold no
            // destroyable tiles.
            Assert.Empty(host.Run(() => host.Game.GameScreen.ObjectLayer.DestroyableTiles));
        }
    }
}
