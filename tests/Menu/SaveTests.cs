/*
 * Exercises saves and high-score tables on the game's storage container. It round-trips a save,
 * its unlocks and the scores through fresh system objects, checks one table's ranking rules, and
 * reads a foreign file and saves written with older version arguments. The finally blocks delete
 * the files written, close storage and reset static unlock flags, because the Game collection
 * shares one game.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Storage;
using Parasitus;
using Xunit;
using ParasitusGame = Parasitus.Parasitus;

namespace ParasitusTests
{
    [Collection("Game")]
    public class SaveTests
    {
        private readonly GameHost host;

        public SaveTests(GameHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// The callback fills storage, and the NotNull check passes only if
        /// RequestStorageDeviceAsync ran it before returning.
        /// </summary>
        private StorageContainer Storage()
        {
            StorageContainer storage = null;
            host.Game.RequestStorageDeviceAsync(container => storage = container, false);
            Assert.NotNull(storage);
            return storage;
        }

        [Fact]
        public void SavesAndHighScoresSurviveARestart()
        {
            MenuDriver.WaitForMainMenu(host);
            host.Run(() =>
            {
                ParasitusGame game = host.Game;
                try
                {
                    SaveGameSystem saves = new SaveGameSystem(game);
                    saves.NewGame();
                    // Sets the unlocks to persist. The asserts below expect them back after the
                    // statics are cleared.
                    game.GameScreen.ObjectLayer.comboUnlocked = 3;
                    ParasitusGame.UnlockedTrooper = true;
                    saves.CheckSaveUnlocks();

                    HighScoreSystem scores = new HighScoreSystem(game);
                    game.RequestStorageDeviceAsync(scores.AsyncLoadScoreTable, true);
                    scores.scoreTables[3].InsertScore(99999);
                    // The top entry is read, renamed and stored back, so the reloaded tables must
                    // match player names as well as scores.
                    HighScoreTable.HighScore best = scores.scoreTables[3].scores[0];
                    best.Player = "ZED";
                    scores.scoreTables[3].scores[0] = best;
                    game.RequestStorageDeviceAsync(scores.Save, true);

                    // The statics are cleared before fresh systems are built, so the asserts prove
                    // the values came back from storage.
                    ParasitusGame.CurrentUnlockedCombo = 0;
                    ParasitusGame.UnlockedTrooper = false;
                    SaveGameSystem savesAfter = new SaveGameSystem(game);
                    HighScoreSystem scoresAfter = new HighScoreSystem(game);
                    game.RequestStorageDeviceAsync(scoresAfter.AsyncLoadScoreTable, true);

                    Assert.True(savesAfter.HasOnePlayerSave);
                    Assert.Equal(3, ParasitusGame.CurrentUnlockedCombo);
                    Assert.True(ParasitusGame.UnlockedTrooper);
                    // Each table is flattened to its stage name, multiplayer flag and a joined
                    // list of player-and-score strings. The two sequences must then be equal,
                    // table by table.
                    Assert.Equal(scores.scoreTables.Select(t => t.stageName + t.isMultiPlayer + string.Join(",", t.scores.Select(s => s.Player + s.Score))),
                        scoresAfter.scoreTables.Select(t => t.stageName + t.isMultiPlayer + string.Join(",", t.scores.Select(s => s.Player + s.Score))));
                }
                finally
                {
                    game.GameScreen.ObjectLayer.comboUnlocked = 0;
                    ParasitusGame.CurrentUnlockedCombo = 0;
                    ParasitusGame.UnlockedTrooper = false;
                    StorageContainer storage = Storage();
                    storage.DeleteFile("savgam_1p.sav");
                    storage.DeleteFile("unlocks.sav");
                    game.CloseStorage();
                }
            });
        }

        [Fact]
        public void HighScoreTableRanksAScoreAndInsertsItInPlace()
        {
            HighScoreTable table = new HighScoreTable();
            foreach (int score in new[] { 500, 400, 300 })
                table.scores.Add(new HighScoreTable.HighScore { Player = "AAA", Score = score });

            // Against 500, 400, 300: 600 ranks first and 350 third. 300 only ties the lowest
            // entry, so it gets 0, no place.
            Assert.Equal(1, table.CheckHighScore(600));
            Assert.Equal(3, table.CheckHighScore(350));
            Assert.Equal(0, table.CheckHighScore(300));

            table.InsertScore(450);
            // Inserting 450 puts it second, and the table keeps three entries, so 300 drops off.
            Assert.Equal(new[] { 500, 450, 400 }, table.scores.Select(s => s.Score));
        }

        [Fact]
        public void SaveFileIsRejectedWithoutItsHeaderAndUpgradedFromAnOldVersion()
        {
            MenuDriver.WaitForMainMenu(host);
            host.Run(() =>
            {
                StorageContainer storage = Storage();
                try
                {
                    using (Stream file = storage.OpenFile("foreign.sav", FileMode.Create))
                        file.Write(new byte[] { 0x12, 0x34, 4, 1, 0, 3, 0 }, 0, 7);
                    SaveGame foreign = new SaveGame("foreign.sav", 1, 4);
                    foreign.ReadSave(storage);
                    Assert.False(foreign.Exists);

                    // This save is written with 3 as the last constructor argument and read back
                    // below with 4. Its lives and stages must survive the read.
                    SaveGame old = new SaveGame("old.sav", 1, 3);
                    old.playerData[0].numLives = 7;
                    old.stagesUnlocked.Add("Intro");
                    old.WriteSave(storage);

                    SaveGame upgraded = new SaveGame("old.sav", 1, 4);
                    upgraded.ReadSave(storage);
                    Assert.True(upgraded.Exists);
                    Assert.Equal(7, upgraded.playerData[0].numLives);
                    Assert.Equal(new[] { "Intro" }, upgraded.stagesUnlocked);
                    using (Stream file = storage.OpenFile("old.sav", FileMode.Open))
                        Assert.Equal(new[] { 0xA4, 0xE3, 4 }, new[] { file.ReadByte(), file.ReadByte(), file.ReadByte() });

                    SaveGame wormSave = new SaveGame("old.sav", 1, 2);
                    // A save written with 2 and towerWorm set must, when read with 4, set
                    // KilledTowerWorm and leave KilledMountainWorm false. Only those statics are
                    // checked.
                    wormSave.towerWorm = true;
                    wormSave.WriteSave(storage);
                    new SaveGame("old.sav", 1, 4).ReadSave(storage);
                    Assert.True(ParasitusGame.KilledTowerWorm);
                    Assert.False(ParasitusGame.KilledMountainWorm);
                }
                finally
                {
                    storage.DeleteFile("foreign.sav");
                    storage.DeleteFile("old.sav");
                    host.Game.CloseStorage();
                    ParasitusGame.KilledTowerWorm = ParasitusGame.KilledMountainWorm = false;
                }
            });
        }
    }
}
