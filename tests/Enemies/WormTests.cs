/*
 * Checks that killing both worm larvae sets the game's static kill flags, unlocks the Trooper,
 * writes that unlock to the unlocks save, and makes starting a game lead to character selection.
 * KillLarva plays one kill in a fresh Arena. The test kills the tower larva first and the mountain
 * larva second, since the unlock is only expected after both. The flags are static and the save
 * persists, so the finally block clears the flags and puts a fresh SaveGame into the save system's
 * non-public globalUnlocks field by reflection. It then deletes the file and closes storage, so
 * later tests in the shared game start locked.
 */
using System.Reflection;
using Microsoft.Xna.Framework.Storage;
using Parasitus;
using Xunit;
using ParasitusGame = Parasitus.Parasitus;

namespace ParasitusTests
{
    [Collection("Game")]
    public class WormTests
    {
        private readonly GameHost host;

        public WormTests(GameHost host)
        {
            this.host = host;
        }

        private void KillLarva(string stage, string map)
        {
            using (Arena arena = new Arena(host, stage, map))
            {
                Worm worm = arena.Enemy<Worm>();
                // The hero is placed at an x 120 less than the worm's centre x.
                arena.PlaceHero(host.Run(() => worm.CentrePos.X) - 120);
                Assert.True(arena.Kill(worm, 2, 1500), map + ": the larva did not die");
            }
        }

        /// <summary>
        /// Killing the larva of the tower and the one of the mountain unlocks the Trooper: it is saved,
        /// and starting a game then asks which hero to play.
        /// </summary>
        [Fact]
        public void BothLarvaeKilledUnlockTheTrooper()
        {
            // Filled in by the storage callback. The finally block deletes the file only when a
            // container was received.
            StorageContainer storage = null;
            try
            {
                KillLarva("Tower", "TowerTop");
                Assert.True(ParasitusGame.KilledTowerWorm);
                Assert.False(ParasitusGame.UnlockedTrooper);
                KillLarva("Mountain", "mountainworm");
                Assert.True(ParasitusGame.KilledMountainWorm);
                Assert.True(ParasitusGame.UnlockedTrooper);

                host.Run(() =>
                {
                    host.Game.RequestStorageDeviceAsync(container => storage = container, false);
                    SaveGame unlocks = new SaveGame("unlocks.sav", 1, 50);
                    unlocks.ReadSave(storage);
                    Assert.True(unlocks.trooperUnlocked);
                });

                MenuDriver.WaitForMainMenu(host);
                MenuDriver.Choose(host, "Trial Game");
                MenuDriver.Choose(host, "Normal");
                Assert.IsType<CharacterSelectScreen>(MenuDriver.Top(host));
                // Two Cancels back out of the screens opened above.
                MenuDriver.Press(host, "Cancel");
                MenuDriver.Press(host, "Cancel");
            }
            finally
            {
                host.Run(() =>
                {
                    ParasitusGame.KilledTowerWorm = ParasitusGame.KilledMountainWorm = ParasitusGame.UnlockedTrooper = false;
                    typeof(SaveGameSystem).GetField("globalUnlocks", BindingFlags.NonPublic | BindingFlags.Instance)
                        .SetValue(host.Game.GameScreen.SaveGameSystem, new SaveGame("unlocks.sav", 1, 50));
                    if (storage != null)
                        storage.DeleteFile("unlocks.sav");
                    host.Game.CloseStorage();
                });
            }
        }
    }
}
