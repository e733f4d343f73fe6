using System;
using System.Collections;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Parasitus;
using Rennovia;
using Xunit;

namespace ParasitusTests
{
    /// <summary>
    /// One map of a stage, loaded by the game screen with its own events, and its hero;
    /// disposing goes back to the main menu and the full-game switch back to trial.
    /// </summary>
    internal sealed class Arena : IDisposable
    {
        private readonly GameHost host;
        public readonly GameScreen Screen;
        public readonly ObjectLayer Layer;
        public BasicHero Hero { get; private set; }

        /// <summary>Damage the hero took since the last Watch (he is healed each frame).</summary>
        public float Hurt { get; private set; }

        public Arena(GameHost host, string stage, string map, bool trial = true)
        {
            this.host = host;
            // Waits up to 900 frames for the game screen before touching it.
            Assert.True(host.FramesUntil(() => host.Game.GameScreen != null && host.Game.GameScreen.IsReady, 900));
            Screen = host.Game.GameScreen;
            Layer = Screen.ObjectLayer;
            host.Run(() =>
            {
                // Set before the stage starts, so the stage sees the chosen mode.
                Guide.SimulateTrialMode = trial;
                Screen.StartStage(stage);
                Layer.SetCurrentMap(GameConfig.GetStageByName(stage).GetLevelSpawn(map), map, true);
            });
            // The map counts as loaded once the switch is over, the map is the right one, and
            // TimeDelta > 0 shows the layer advancing. The failure text is built on the game
            // thread.
            Assert.True(host.FramesUntil(() => !Layer.SwitchingMap && Layer.CurrentMap.Name == map && Layer.TimeDelta > 0, 600),
                host.Run(() => $"{map} not loaded: {Screen.CurrentStage.Name}/{Layer.CurrentMap.Name} switching {Layer.SwitchingMap} paused {Layer.Paused} overlay {MenuDriver.Overlay(Screen)}"));
            // Two extra frames let the new map run its first updates before the hero is read.
            host.Frames(2);
            host.Run(() =>
            {
                Hero = (BasicHero)Layer.Heroes[0];
                // Spare lives keep deaths during a test from ending the game; a multiplier of 2
                // runs the layer faster per frame.
                Hero.Lives = 9;
                Layer.TimeMultiplier = 2;
            });
        }

        /// <summary>The first one of them along the level.</summary>
        public T Enemy<T>(Func<T, bool> pick = null) where T : Character
        {
            // First throws InvalidOperationException when nothing matches; ordering by PosX picks
            // the leftmost.
            return host.Run(() => Layer.Characters.OfType<T>().Where(c => pick == null || pick(c)).OrderBy(c => c.PosX).First());
        }

        /// <summary>Puts the hero's feet at x on the level's floor.</summary>
        public void PlaceHero(float x)
        {
            // Puts the rect's top 2 units above the floor line: spawn Y 500 and height 64 give y
            // 434.
            host.Run(() => Hero.TeleportSpawn(new Vector2(x, Layer.SpawnPoint.Y - Hero.Rect.Dimensions.Y - 2)));
        }

        /// <summary>Runs frames until done, healing the hero and adding up what he lost.</summary>
        public bool Run(int frames, Func<bool> done)
        {
            return host.FramesUntil(() =>
            {
                // Skipping drawing makes each waited frame cheaper.
                host.Game.SuppressDraw();
                // A dead hero is not healed, so deaths still happen. At MaxHealth 100 and Health
                // 70, Hurt grows by 30.
                if (Hero.Health < Hero.MaxHealth && !Hero.IsDead)
                {
                    Hurt += Hero.MaxHealth - Hero.Health;
                    Hero.AddHealth(Hero.MaxHealth);
                }
                return done();
            }, frames);
        }

        /// <summary>Hits the character as the hero would, every 12 frames, until it has died and faded out of the layer.</summary>
        public bool Kill(Character enemy, float damage, int frames)
        {
            int frame = 0;
            return Run(frames, () =>
            {
                // Hits land on frames 0, 12, 24 and so on, and stop once the enemy is dead or
                // gone.
                if (frame++ % 12 == 0 && !enemy.IsDead && Layer.Characters.Contains(enemy))
                    enemy.TakeDamage(Hero, damage, true);
                // Done only when the enemy leaves the layer, which is after its fade, not at
                // death.
                return !Layer.Characters.Contains(enemy);
            });
        }

        public int Pickups
        {
            // Reads the private pickups collection by reflection.
            get { return host.Run(() => ((ICollection)MenuDriver.Field(Layer.PickupLayer, "pickups")).Count); }
        }

        public void Dispose()
        {
            host.Run(() => GameScreen.ChangeStage("gotomainmenu", false));
            // The trial switch is reset before the assert, so it is restored even when the menu
            // never comes back.
            bool back = host.FramesUntil(() => MenuDriver.Field(Screen, "pendingStage") == null && Screen.CurrentStage.Name == "MainMenu"
                && MenuDriver.Overlay(Screen) is MainMenuScreen, 600);
            host.Run(() => Guide.SimulateTrialMode = true);
            Assert.True(back, "not back at the main menu");
        }
    }
}
