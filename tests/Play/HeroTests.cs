/*
 * Checks hero rules inside a running stage: sword damage and score, pickups from killed enemies,
 * the combo multiplier, death with and without lives left, and respawning in a two-player game.
 * Every test starts the Intro stage through PlayDriver, which waits for the main menu first. It
 * then adds or changes characters inside host.Run and waits for the result with FramesUntil. Every
 * test returns to the main menu in a finally block, and a test that changes a layer or static
 * setting, such as the unlocked combo level or the two-player flags, puts it back there first.
 */
using Microsoft.Xna.Framework;
using Parasitus;
using Rennovia;
using Xunit;
using ParasitusGame = Parasitus.Parasitus;

namespace ParasitusTests
{
    [Collection("Game")]
    public class HeroTests
    {
        private readonly GameHost host;

        public HeroTests(GameHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Looked up on each use, so it follows the layer of the stage currently loaded.
        /// </summary>
        private ObjectLayer Layer { get { return host.Game.GameScreen.ObjectLayer; } }

        /// <summary>
        /// Returns the zombie created inside host.Run, so the caller holds the same object the
        /// layer updates.
        /// </summary>
        private Zombie AddZombie(Vector2 pos)
        {
            return host.Run(() =>
            {
                Zombie zombie = new Zombie(Layer, 10, 1);
                Layer.AddCharacter(zombie);
                zombie.Pos = pos;
                zombie.AI.ResetAI();
                return zombie;
            });
        }

        [Fact]
        public void SwordHitTakesHealthFromAnEnemyAndScoresIt()
        {
            BasicHero hero = PlayDriver.StartStage(host, "Intro");
            try
            {
                // The zombie goes 40 units out on the side the hero faces and 10 up, so forward
                // attacks point at it.
                Zombie zombie = AddZombie(hero.Pos + new Vector2(hero.FaceRight ? 40 : -40, -10));
                float health = zombie.Health;
                // Fire is tapped up to 20 times, stopping at the first hit; each tap takes six
                // frames, so the wait is capped at 120 frames.
                for (int i = 0; i < 20 && zombie.Health == health; i++)
                    PlayDriver.Tap(host, hero, "Fire");

                host.Run(() =>
                {
                    Assert.True(zombie.Health < health);
                    // Score gained equals damage dealt: a zombie going from 10 to 7 health must
                    // leave the hero at 3 points.
                    Assert.Equal(health - zombie.Health, hero.Score);
                });
            }
            finally
            {
                PlayDriver.BackToMainMenu(host);
            }
        }

        [Fact]
        public void ExtraLifeDroppedByAKilledEnemyAddsALife()
        {
            BasicHero hero = PlayDriver.StartStage(host, "Intro");
            try
            {
                int lives = hero.Lives;
                // The zombie is placed directly above the hero.
                Zombie zombie = AddZombie(hero.Pos - new Vector2(0, 20));
                host.Run(() =>
                {
                    zombie.PickupName = "ExtraLife";
                    // Damage equal to its full health kills the zombie in one call, which drops
                    // the named pickup.
                    zombie.ForceTakeDamage(hero, zombie.Health, false);
                });
                Assert.True(host.FramesUntil(() => hero.Lives != lives, 900));
                // The extra 30 frames check that exactly one life was added, not more.
                host.Frames(30);
                Assert.Equal(lives + 1, hero.Lives);
            }
            finally
            {
                PlayDriver.BackToMainMenu(host);
            }
        }

        [Fact]
        public void FillingTheComboBarMultipliesTheScoreUntilTheBarDrains()
        {
            BasicHero hero = PlayDriver.StartStage(host, "Intro");
            try
            {
                host.Run(() =>
                {
                    int unlocked = Layer.comboUnlocked;
                    // comboUnlocked is raised to 8 for this test only; the old value is put back
                    // in the finally below.
                    Layer.comboUnlocked = 8;
                    try
                    {
                        Weapon weapon = new Weapon(hero);
                        // A bar of 4 gives no multiplier yet, so 3 points score 3.
                        weapon.AddToCombo(4);
                        hero.AddScore(3);
                        Assert.Equal(3, hero.Score);

                        // Adding 6 more, 10 in all, raises the multiplier to 2, so the next 3
                        // points score 6 and the total is 9.
                        weapon.AddToCombo(6);
                        Assert.Equal(2, hero.ScoreMultiplier);
                        hero.AddScore(3);
                        Assert.Equal(9, hero.Score);

                        // Weapon updates drain the bar; the loop stops when the multiplier is back
                        // to 1, or after 100000 updates.
                        for (int i = 0; i < 100000 && hero.ScoreMultiplier > 1; i++)
                            weapon.Update();
                        Assert.Equal(0, weapon.ComboBar);
                        hero.AddScore(3);
                        // With the bar empty the multiplier is 1 again: 9 + 3 = 12.
                        Assert.Equal(12, hero.Score);
                    }
                    finally
                    {
                        Layer.comboUnlocked = unlocked;
                    }
                });
            }
            finally
            {
                PlayDriver.BackToMainMenu(host);
            }
        }

        [Fact]
        public void DeadHeroComesBackWithALifeLessAndWithNoneLeftTheStageStartsOver()
        {
            BasicHero hero = PlayDriver.StartStage(host, "Intro");
            try
            {
                host.Run(() =>
                {
                    // With one life, the first death uses it up and the same hero object revives.
                    hero.Lives = 1;
                    hero.ForceTakeDamage(null, hero.MaxHealth, false);
                    Assert.True(hero.IsDead);
                });
                Assert.True(host.FramesUntil(() => !hero.IsDead, 900));
                host.Run(() =>
                {
                    Assert.Same(hero, Layer.Heroes[0]);
                    Assert.Equal(0, hero.Lives);
                    // The revived hero has 0 lives and full health.
                    Assert.Equal(hero.MaxHealth, hero.Health);
                    // A death at 0 lives restarts the stage, so the wait below looks for a new
                    // hero object in slot 0.
                    hero.ForceTakeDamage(null, hero.MaxHealth, false);
                });

                Assert.True(host.FramesUntil(() => PlayDriver.Playable(host) && Layer.Heroes[0] != hero, 1500));
                host.Run(() =>
                {
                    Assert.Equal("Intro", host.Game.GameScreen.CurrentStage.Name);
                    Assert.False(Layer.Heroes[0].IsDead);
                    // The new hero starts with at least the default lives.
                    Assert.True(Layer.Heroes[0].Lives >= BasicHero.DefaultLives);
                });
            }
            finally
            {
                PlayDriver.BackToMainMenu(host);
            }
        }

        [Fact]
        public void TwoPlayerGameSplitsTheScreenAndRespawnsTheFallenHeroBesideTheOther()
        {
            MenuDriver.WaitForMainMenu(host);
            try
            {
                host.Run(() =>
                {
                    // Set before StartStage so the stage loads two heroes, the second a Trooper.
                    host.Game.GameScreen.Is2PlayerGame = true;
                    ParasitusGame.Player2IsTrooper = true;
                });
                BasicHero first = PlayDriver.StartStage(host, "Intro");
                BasicHero second = host.Run(() => (BasicHero)Layer.Heroes[1]);
                host.Run(() =>
                {
                    Assert.IsType<Ninja>(first);
                    Assert.IsType<Trooper>(second);
                    Assert.Equal(PlayerDevice.GamePad2, second.PlayerDevice);
                    Assert.True(Layer.Is2Player);
                    Assert.Same(first, second.OtherHero);

                    // Every non-hero is removed, keeping enemies out of the respawn check.
                    foreach (Character enemy in Layer.Characters.FindAll(c => !c.IsHero))
                        enemy.Dispose();
                    // The first hero is moved 200 to the right, so the respawn position is checked
                    // against its new spot.
                    first.TeleportSpawn(first.Pos + new Vector2(200, 0));
                    second.ForceTakeDamage(null, second.MaxHealth, false);
                });
                Assert.True(host.FramesUntil(() => second.IsWaitingRespawn, 900));
                // The fallen hero waits dead with a countdown running before it returns.
                Assert.True(host.Run(() => second.IsDead && second.ReviveCountdown > 0));

                Assert.True(host.FramesUntil(() => !second.IsDead, 3000));
                host.Frames(5);
                host.Run(() =>
                {
                    // Five frames after revival the camera is within 1 unit of its target.
                    Assert.Equal(Layer.LayerCamera.Position.X, Layer.LayerCamera.Target.X, 1.0);
                    Assert.Equal(BasicHero.DefaultLives - 1, second.Lives);
                    // The respawn lies within 40 units either side of the first hero's x.
                    Assert.InRange(second.PosX, first.PosX - 40, first.PosX + 40);
                });
            }
            finally
            {
                host.Run(() =>
                {
                    // Both two-player settings go back to false before the menu reloads, so later
                    // tests get a one-player game.
                    host.Game.GameScreen.Is2PlayerGame = false;
                    ParasitusGame.Player2IsTrooper = false;
                });
                PlayDriver.BackToMainMenu(host);
            }
        }
    }
}
