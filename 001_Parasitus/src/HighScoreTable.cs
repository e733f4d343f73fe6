/*
 * Holds one ranked list of name and score pairs for a stage and a mode, and converts that list to
 * and from an XML element. Entries are kept highest first: InitWithRandomValues, CheckHighScore
 * and Import each sort the list, and InsertScore takes its position from CheckHighScore. Export
 * packs the entries into bytes, adds 78 modulo 256 to each byte and writes the result as base64
 * text. Import undoes those steps in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennovia;
using System.Xml;
using System.Xml.Linq;

namespace Parasitus
{
    public class HighScoreTable : Xmlable
    {
        public struct HighScore
        {
            public string Player;
            public int Score;
        }

        public string stageName = "";
        /// <summary>
        /// Written out as GameType 1 when true and 0 when false.
        /// </summary>
        public bool isMultiPlayer;
        public List<HighScore> scores;

        public HighScoreTable()
        {
            scores = new List<HighScore>();
        }

        /// <summary>
        /// Builds exactly ten entries. Ten distinct indices are drawn by removing each pick from
        /// nameSet, and each chosen name is cut to its first three letters.
        /// </summary>
        public void InitWithRandomValues()
        {
            // the base name table
            string[] possibleNames = {
                "Arlo", "Bexley", "Corin", "Dorian", "Emrys", "Fenwick", "Galen", "Halden",
                "Idris", "Jorvik", "Kestrel", "Lorcan", "Marlow", "Nevin", "Orrin",
                "Perrin", "Quill", "Rowan", "Soren", "Tamsin", "Ulric", "Varek",
                "Wystan", "Xander", "Yorick", "Zephyr", "Bram"
            };

            List<int> nameSet = new List<int>();
            for (int ii = 0; ii < possibleNames.Length; ii++)
            {
                nameSet.Add(ii);
            }

            List<int> chosenIndices = new List<int>();
            // Stops at ten picks even though more names are available; the nameSet check would end
            // the loop earlier only if the name table were shorter.
            while (nameSet.Count > 0 && chosenIndices.Count < 10)
            {
                int randomNameIndex = Gus.NextInt(0, nameSet.Count);
                chosenIndices.Add(nameSet[randomNameIndex]);
                nameSet.RemoveAt(randomNameIndex);
            }

            scores.Clear();
            int highestScore = 350;
            int baseScore = 500;
            foreach (int i_name in chosenIndices)
            {
                HighScore randomScore;
                randomScore.Player = possibleNames[i_name].Substring(0, 3);
                randomScore.Score = Gus.NextInt(highestScore, baseScore);
                scores.Add(randomScore);

                // The score range narrows with each entry. The first uses Gus.NextInt(350, 500),
                // the second (310, 450) and the third (270, 400). After the eighth entry the lower
                // bound stays at 30, and the tenth entry uses (30, 50).
                if (baseScore > 50)
                {
                    baseScore -= 50;
                }

                if (highestScore > 50)
                {
                    highestScore -= 40;
                }

            }

            // The ranges overlap, so the list is sorted highest first at the end.
            scores.Sort(delegate(HighScore hs1, HighScore hs2)
            {
                return hs2.Score.CompareTo(hs1.Score);
            });
        }

        /// <summary>
        /// Sorts highest first and returns the 1-based position of the first entry strictly below
        /// score, or 0 if there is none. With 500, 400 and 300, a score of 400 returns 3 because
        /// ties rank below existing entries, 250 returns 0, and an empty table always returns 0.
        /// </summary>
        public int CheckHighScore(int score)
        {
            scores.Sort(delegate(HighScore hs1, HighScore hs2)
            {
                return hs2.Score.CompareTo(hs1.Score);
            });

            int i = 0;

            for (i = 0; i < scores.Count; i++)
            {
                if (scores[i].Score < score)
                {
                    break;
                }
            }

            if (i < scores.Count)
            {
                return i + 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Inserts the score with an empty player name at the rank CheckHighScore gives, then drops
        /// the last entry so the table keeps its size. A score that ranks nowhere leaves the table
        /// unchanged.
        /// </summary>
        public void InsertScore(int score)
        {
            int i = CheckHighScore(score);
            if (i > 0)
            {
                i--;
                HighScore hScore;
                hScore.Player = "";
                hScore.Score = score;
                scores.Insert(i, hScore);
                scores.RemoveAt(scores.Count - 1);
            }
        }


        public void Import(XElement node)
        {
            XElement el = node;

            // GameType 1 means multi-player, and any other number reads as single-player.
            stageName = el.Attribute("Stage").Value;
            int gameTypeInt = Int32.Parse(el.Attribute("GameType").Value);
            isMultiPlayer = (gameTypeInt == 1);
            int iNumEntries = int.Parse(el.Attribute("NumEntries").Value);

            string base64Data = el.Value;
            byte[] data = Convert.FromBase64String(base64Data);

            // decrypt the string
            for (int i = 0; i < data.Length; i++)
            {
                // Reverses the shift that Export applies, so a stored byte of 30 becomes 30 - 78 +
                // 256 = 208.
                int n = data[i];
                n -= 78;
                if (n >= 256)
                {
                    n -= 256;
                }
                if (n < 0)
                {
                    n += 256;
                }
                data[i] = (byte)n;
            }

            // read the encrypted data
            int dataIndex = 0;
            for (int i = 0; i < iNumEntries; i++)
            {
                // An entry is read only while bytes remain, so a NumEntries larger than the data
                // adds no further entries once the data runs out.
                if (dataIndex < data.Length)
                {

                    // Each record is a length byte, then that many one-byte characters, then four
                    // score bytes with the lowest first.
                    int nameLength = data[dataIndex];
                    dataIndex++;

                    // read the name
                    string playerName = "";
                    for (int j = 0; j < nameLength; j++)
                    {
                        playerName += (char)data[dataIndex];
                        dataIndex++;
                    }

                    // read the score
                    int score = 0;
                    for (int j = 0; j < 32; j += 8)
                    {
                        // Bytes 44, 1, 0, 0 give 44 + (1 << 8) = 300.
                        score += (data[dataIndex] << j);
                        dataIndex++;
                    }

                    HighScore hScore;
                    hScore.Player = playerName;
                    hScore.Score = score;
                    // Entries are appended to whatever the list already holds, and the list is
                    // sorted afterwards.
                    scores.Add(hScore);
                }
            }

            scores.Sort(delegate(HighScore hs1, HighScore hs2)
            {
                return hs2.Score.CompareTo(hs1.Score);
            });
        }

        public void Export(XmlWriter writer)
        {
            // The buffer holds 5 bytes per entry plus each name's length, so the name "Ari" with a
            // score of 300 takes 8 bytes.
            int dataSize = 0;
            for (int i = 0; i < scores.Count; i++)
            {
                dataSize += 5; // name length byte + 4 score bytes
                dataSize += scores[i].Player.Length;
            }

            byte[] data = new byte[dataSize];
            int dataIndex = 0;
            for (int i = 0; i < scores.Count; i++)
            {
                HighScore score = scores[i];

                // Both the name length and each character are cast down to a single byte.
                byte scoreNameLength = (byte)score.Player.Length;
                data[dataIndex++] = scoreNameLength;

                for (int j = 0; j < score.Player.Length; j++)
                {
                    data[dataIndex++] = (byte)score.Player[j]; // name
                }

                for (int j = 0; j < 32; j += 8)
                {
                    // The score bytes go out lowest first, which is the order Import reads them
                    // in, so 300 becomes 44, 1, 0, 0.
                    int rs = (score.Score >> (j)) & 255;
                    data[dataIndex++] += (byte)rs;
                }
            }

            // encrypt the string
            for (int i = 0; i < data.Length; i++)
            {
                // Adds 78 modulo 256 to each byte, the inverse of Import's step, so 208 becomes
                // 30.
                int n = data[i];
                n += 78;
                if (n >= 256)
                {
                    n -= 256;
                }
                if (n < 0)
                {
                    n += 256;
                }
                data[i] = (byte)n;
            }

            string base64Data = Convert.ToBase64String(data);

            // The attributes carry the stage, the mode as 0 or 1, and the entry count, which
            // Import needs in order to read the base64 body.
            writer.WriteStartElement("HighScoreTable");

            writer.WriteAttributeString("Stage", stageName);
            int gameTypeInt = (isMultiPlayer) ? 1 : 0;
            writer.WriteAttributeString("GameType", gameTypeInt.ToString());
            writer.WriteAttributeString("NumEntries", scores.Count.ToString());

            writer.WriteString(base64Data);

            writer.WriteEndElement();
       }
    }
}
