/*
 * Keeps one high-score table for each stage and each player mode, and stores them in a file named
 * highscores.hst inside a storage container. The constructor records the order of the stages.
 * Loading and clearing run as callbacks handed to game.RequestStorageDeviceAsync, and Save uses a
 * container that its caller supplies. After the file is read, or fails to be read, the load
 * callback fills in any stage and mode pair that has no table, using random entries.
 * CheckHighScore asks for a load if one is still needed, then ranks a score against the table for
 * the current stage and player count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Storage;
using Rennovia;
using System.IO;
using System.Xml.Linq;
using System.Xml;

namespace Parasitus
{
    public class HighScoreSystem
    {
        Parasitus game;

        public List<HighScoreTable> scoreTables;
        public List<string> scoreStages;

        /// <summary>
        /// True only after highscores.hst has been opened and parsed without an exception; while it
        /// is false, each CheckLoadTables call requests another load.
        /// </summary>
        private bool bScoreTablesLoaded;
        private string highScorePath;

        public HighScoreSystem(Parasitus gameObject)
        {
            game = gameObject;

            bScoreTablesLoaded = false;

            scoreTables = new List<HighScoreTable>();

            // Follows the NextStage chain from the new-game stage until a name no longer resolves,
            // so scoreStages lists the stages in play order. If the new-game stage does not
            // resolve, the list stays empty and no default tables are ever created.
            scoreStages = new List<string>();
            GameStage stageIt = GameConfig.GetStageByName(GameConfig.sNewGameStage);
            int num = 0;
            while (stageIt != null)
            {
                scoreStages.Add(stageIt.Name);
                stageIt = GameConfig.GetStageByName(stageIt.NextStage);
                num++;
            }
        }

        public void AsyncLoadScoreTable(StorageContainer container)
        {
            HighScoreTable tableIt = null;

            try
            {
                Stream stream = container.OpenFile("highscores.hst", FileMode.Open, FileAccess.Read);
                // The list is cleared only after the file has opened, so if opening throws, the
                // tables already in memory are kept.
                scoreTables.Clear();

                XDocument xDoc = XDocument.Load(stream);
                XElement spriteRootNode = xDoc.Descendants("HighScores").First();

                if (spriteRootNode == null)
                {
                    bScoreTablesLoaded = false;
                    return;
                }

                XElement anims = spriteRootNode;

                // Each HighScoreTable element becomes one table, and Import decodes its entries.
                var tables = anims.Descendants("HighScoreTable");
                foreach (XElement tableXml in tables)
                {
                    tableIt = new HighScoreTable();
                    tableIt.Import(tableXml);
                    scoreTables.Add(tableIt);
                    tableIt = null;
                }

                stream.Close();
                bScoreTablesLoaded = true;
            }
            catch (Exception)
            {
                // Any failure, including a missing file, leaves the flag false; the missing tables
                // are still filled in below.
                bScoreTablesLoaded = false;
            }

            // assure that at minimum, theres a score table for each set of conditions
            for (int i = 0; i < scoreStages.Count; i++)
            {
                // j picks the mode, 0 for single-player and 1 for multi-player, so three stages
                // need six tables.
                for (int j = 0; j < 2; j++)
                {
                    tableIt = null;
                    for (int k = 0; k < scoreTables.Count; k++)
                    {
                        if (scoreTables[k].stageName == scoreStages[i])
                        {
                            if ((scoreTables[k].isMultiPlayer ? 1 : 0) == ((j == 0) ? 0 : 1))
                            {
                                tableIt = scoreTables[k];
                                break;
                            }
                        }
                    }

                    // No table matched this stage and mode, so a randomly filled one is added.
                    // When the file holds two tables for the same pair, the first one found is
                    // used here and in GetCurrentStageTableIndex.
                    if (tableIt == null)
                    {
                        tableIt = new HighScoreTable();
                        tableIt.stageName = scoreStages[i];
                        tableIt.isMultiPlayer = (j == 0) ? false : true;
                        tableIt.InitWithRandomValues();
                        scoreTables.Add(tableIt);
                    }
                }
            }
        }

        /// <summary>
        /// A load is not requested while the game reports that it is saving. The return value is
        /// the flag as it stands once the request call returns.
        /// </summary>
        public bool CheckLoadTables()
        {
            // try the score tables
            if (!bScoreTablesLoaded && !game.IsCurrentlySaving)
            {
                
                game.RequestStorageDeviceAsync(this.AsyncLoadScoreTable, true);
            }

            return bScoreTablesLoaded;
        }

        public void ClearData()
        {
            game.RequestStorageDeviceAsync(this.AsyncClearData, true);
        }

        /// <summary>
        /// Errors from the delete are ignored. Clearing the list and the flag makes the next
        /// CheckLoadTables request a reload, and with the file gone that reload produces random
        /// tables.
        /// </summary>
        public void AsyncClearData(StorageContainer c)
        {
            try
            {
                c.DeleteFile("highscores.hst");
            }
            catch (Exception)
            {
            }

            scoreTables.Clear();
            bScoreTablesLoaded = false;
        }

        /// <summary>
        /// Writes a single HighScores root holding every table through HighScoreTable.Export.
        /// FileMode.Create replaces any existing file, and every exception is swallowed, so a
        /// failed save gives no signal.
        /// </summary>
        public void Save(StorageContainer container)
        {
            try
            {
                var stream = container.OpenFile("highscores.hst", FileMode.Create, FileAccess.Write);

                if (stream != null)
                {
                    var writer = XmlWriter.Create(stream);

                    writer.WriteStartElement("HighScores");

                    for (int i = 0; i < scoreTables.Count; i++)
                    {
                        scoreTables[i].Export(writer);
                    }

                    writer.WriteEndElement();

                    writer.Flush();
                    writer.Close();
                    stream.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the position of the current stage in scoreStages, or -1 if that stage is not in
        /// the chain.
        /// </summary>
        public int GetCurrentStageIndex()
        {
            for (int i = 0; i < scoreStages.Count; i++)
            {
                if (scoreStages[i] == game.GameScreen.CurrentStage.Name)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Matches on both stage name and two-player flag, and returns the first such table or -1,
        /// for example before any tables exist.
        /// </summary>
        public int GetCurrentStageTableIndex()
        {
            for (int i = 0; i < scoreTables.Count; i++)
            {
                if (scoreTables[i].stageName == game.GameScreen.CurrentStage.Name 
                    && scoreTables[i].isMultiPlayer == game.GameScreen.Is2PlayerGame)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the 1-based rank the score would take in the current table, or 0 if it ranks
        /// nowhere or no table exists. The load is only requested here, so the ranking uses
        /// whatever tables are in memory at that moment.
        /// </summary>
        public int CheckHighScore(int score)
        {
            CheckLoadTables();

            int tableindex = GetCurrentStageTableIndex();

            if (tableindex == -1)
                return 0;

            int rank = scoreTables[tableindex].CheckHighScore(score);

            return rank;
        }
    }
}
