/*
 * Runs live enemy fights in an Arena built from a stage and map, and checks that each enemy closes
 * on the hero, hurts him and dies. Game objects are read and changed through host.Run. arena.Run
 * steps frames until its condition holds or its frame budget runs out, and returns whether the
 * condition held. The tank test also fires a MirvRocket by hand, then hits the driver every frame
 * until the layer's current map becomes TrainWreck.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Parasitus;
using Rennovia;
using Xunit;

namespace ParasitusTests
{
    /// <summary>
    /// Tests in the "Game" collection share one GameHost fixture, and xUnit runs them one at a
    /// time, so no two tests change the game at once.
    /// </summary>
    [Collection("Game")]
    public class EnemyTests
    {
        private readonly GameHost host;

        public EnemyTests(GameHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// The first enemy of the type that its map's AddEnemy event put in the layer, left alone with the hero, comes for him
        /// (turrets only shoot), hurts him, and dies from hits, dropping its pickup.
        /// </summary>
        [Theory]
        [InlineData("Intro", "TownEntrance", "Runner", true)]
        [InlineData("Intro", "TownEntrance", "Zombie", true)]
        [InlineData("Intro", "TrainWreck", "CorpseZombie", true)]
        [InlineData("Intro", "TownEntrance", "Bird", true)]
        [InlineData("Intro", "TownEntrance", "Ghoul", true)]
        [InlineData("Tower", "CastleEntrance", "ShieldKnight", true)]
        [InlineData("Tower", "CastleEntrance", "Shepherd", true)]
        [InlineData("Tower", "CastleEntrance", "Gargoyle", true)]
        [InlineData("Tower", "CastleCorner", "Praxus", false)]
        [InlineData("Tower", "CastleCorner", "Frank", true)]
        [InlineData("Castle", "Skyway1", "Cyclops", true)]
        public void EnemyHuntsTheHeroAndDiesFromHits(string stage, string map, string type, bool walks)
        {
            using (Arena arena = new Arena(host, stage, map))
            {
                // CorpseZombie is not a class of its own: it is a Zombie whose private isCorpse
                // field is true.
                bool corpse = type == "CorpseZombie";
                // An enemy matches when its class name matches; a Zombie must also have isCorpse
                // equal to corpse, so "Zombie" picks a standing one and "CorpseZombie" a lying
                // one. Other classes pass the second clause unchecked.
                BipedalEnemy enemy = arena.Enemy<BipedalEnemy>(e => (corpse ? "Zombie" : type) == e.GetType().Name
                    && (!(e is Zombie) || (bool)MenuDriver.Field(e, "isCorpse") == corpse));
                // Both values are horizontal distances between centres. closest starts at
                // float.MaxValue, so the first frame's distance always replaces it.
                float start = 0, closest = float.MaxValue;
                // Collects the class name of each AI the enemy runs during the fight; the Gargoyle
                // must show more than one.
                HashSet<string> ais = new HashSet<string>();
                // PlaceHero gets an X 110 less than the enemy's centre, which gives a walker a gap
                // to close.
                arena.PlaceHero(host.Run(() => enemy.CentrePos.X) - 110);
                host.Run(() =>
                {
                    // Disposing every other non-hero character leaves the enemy alone with the
                    // hero, so any hurt counted later comes from it.
                    foreach (Character other in arena.Layer.Characters.FindAll(c => c != enemy && !c.IsHero))
                        other.Dispose();
                    enemy.SetActive();
                    // start is measured in the same call as SetActive, so the approach is judged
                    // from where the enemy stood when it woke.
                    start = Math.Abs(enemy.CentrePos.X - arena.Hero.CentrePos.X);
                });

                // The fight passes once the hero is hurt, a walker has come more than 32 closer
                // than it started, and a Gargoyle has switched AI. For example, start 110 needs
                // closest below 78. Praxus has walks false, so for it only the hurt counts.
                bool fought = arena.Run(1500, () =>
                {
                    closest = Math.Min(closest, Math.Abs(enemy.CentrePos.X - arena.Hero.CentrePos.X));
                    ais.Add(enemy.AI.GetType().Name);
                    return arena.Hurt > 0 && (!walks || closest < start - 32) && (type != "Gargoyle" || ais.Count > 1);
                });
                if (!fought) Assert.Fail(host.Run(() => $"{type}: hurt {arena.Hurt}, from {start} to {closest}, AIs {string.Join(",", ais)} at {enemy.Pos} active {enemy.IsActive} state {enemy.AI.State} hero {arena.Hero.Pos}"));

                // The pickup count is taken before the kill. Setting PickupName gives the enemy
                // something to drop, and the count must then rise by exactly one.
                int pickups = arena.Pickups;
                host.Run(() => enemy.PickupName = "Health");
                // Kill returns false when the enemy has not died and faded within its budget. The
                // message lists health, damage, animation, frame and fade, to show where the death
                // stalled.
                if (!arena.Kill(enemy, 2, 1500))
                    Assert.Fail(host.Run(() => $"{type} did not die and fade out: health {enemy.Health} dead {enemy.IsDead} td {enemy.IsTakingDamage} inv {enemy.Invulnerable} anim {(enemy.Tile == null ? -1 : enemy.Tile.CurAnim)} frame {(enemy.Tile == null ? -1 : enemy.Tile.CurrentAnimation.CurFrame)} fade {MenuDriver.Field(enemy, "fade")} state {enemy.AI.State}"));
                Assert.Equal(pickups + 1, arena.Pickups);
            }
        }

        /// <summary>
        /// The train's tank wakes with the arena, its driver's minigun and rockets hurt the hero; the driver
        /// dies from hits, the tank goes up in rockets and the train crashes into the next map.
        /// </summary>
        [Fact]
        public void TrainTankFightsAndItsDriversDeathWrecksTheTrain()
        {
            using (Arena arena = new Arena(host, "Intro", "TrainRide"))
            {
                Tank tank = arena.Enemy<Tank>();
                host.Run(() =>
                {
                    // The TankDriver is kept along with the tank and hero, because the later steps
                    // read him from the tank's AI and kill him.
                    foreach (Character other in arena.Layer.Characters.FindAll(c => c != tank && !c.IsHero && !(c is TankDriver)))
                        other.Dispose();
                });
                arena.PlaceHero(192);
                // Within 600 frames, the blockade must be on, the tank active and the hero hurt.
                Assert.True(arena.Run(600, () => arena.Layer.BlockadeEnabled && tank.IsActive && arena.Hurt > 0), "the tank did not fight");

                TankDriver driver = host.Run(() => ((TankAI)tank.AI).Driver);
                bool hid = false;
                // hid latches true on the first frame the driver hides. The condition then needs a
                // later frame where he is up again, with himself and his tile visible.
                Assert.True(arena.Run(1500, () => (hid |= driver.IsHiding) && !driver.IsHiding && driver.Visible && driver.Tile.Visible),
                    "the driver did not come up again after hiding");
                host.Run(() =>
                {
                    // Reads private static particle systems of TankDriverAI by reflection, so the
                    // hand-made rocket draws with the same trails.
                    Func<string, object> trail = name => typeof(TankDriverAI).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                    FireballParticleSystem fire = (FireballParticleSystem)trail("fireTrailSystem");
                    ProjectileTrailParticleSystem smoke = (ProjectileTrailParticleSystem)trail("smokeTrailSystem");
                    FireTrailParticleSystem flame = (FireTrailParticleSystem)trail("rocketTrailSystem");
                    MirvRocket mirv = new MirvRocket(tank, ref fire, ref smoke, ref flame, driver);
                    // The rocket is launched at X 2200 and exploded at once. It then gets at most
                    // 600 updates to go inactive.
                    mirv.Launch(new Vector3(2200, 0, 0), Vector3.UnitY, arena.Hero);
                    mirv.Explode();
                    for (int frame = 0; frame < 600 && mirv.IsActive; frame++)
                        mirv.Update();
                    // spent is taken before Dispose and asserted after it, so the rocket is freed
                    // whether the check passes or not.
                    bool spent = !mirv.IsActive;
                    mirv.Dispose();
                    Assert.True(spent, "bomblets falling past the end of the map never went out");
                });
                Assert.True(arena.Run(3000, () =>
                {
                    // Hits of 5 land each frame only while the driver lives. After that the loop
                    // just waits up to 3000 frames for the map switch.
                    if (!driver.IsDead)
                        driver.TakeDamage(arena.Hero, 5, true);
                    return arena.Layer.CurrentMap.Name == "TrainWreck";
                }), "the train did not crash into TrainWreck");
            }
        }
    }
}
