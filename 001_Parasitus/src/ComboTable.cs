/*
 * Holds static lookup tables for five combo multiplier levels. Initialize fills each level's
 * floor, ceiling, up rate and down rate, plus three praise strings per level. GetLevelInfo returns
 * a level's numbers, and GetLevelString picks one of that level's strings at random. Initialize
 * must run before either call, because the arrays and the Random start out null.
 */
using System;

namespace Parasitus
{
    public class ComboTable
    {
        /// <summary>
        /// Initialize sizes every array from these two counts, so the counts must not change after
        /// it has run.
        /// </summary>
        static public int numMultiplier = 5;
        static public int numLvlStrings = 3;

        static float[] multiLvlFloor = null;
        static float[] multiLvlCeiling = null;
        static float[] multiLvlUpRate = null;
        static float[] multiLvlDownRate = null;
        static string[,] multiLvlStrings = null;
        static Random stringRandom = null;

        static public void Initialize()
        {
            multiLvlFloor = new float[numMultiplier];
            multiLvlCeiling = new float[numMultiplier];
            multiLvlUpRate = new float[numMultiplier];
            multiLvlDownRate = new float[numMultiplier];

            multiLvlFloor[0] = 0f;
            multiLvlCeiling[0] = 10f;
            multiLvlDownRate[0] = 0.025f;
            // The up rates follow 2/(level+2), giving 1, 2/3, 1/2, 2/5 and 1/3, so higher levels
            // rise more slowly; every level has a down rate of 0.025.
            multiLvlUpRate[0] = 1.0f;
            multiLvlFloor[1] = 10f;
            multiLvlCeiling[1] = 20f;
            multiLvlDownRate[1] = 0.025f;
            multiLvlUpRate[1] = 0.6667f;
            multiLvlFloor[2] = 30f;
            multiLvlCeiling[2] = 40f;
            multiLvlDownRate[2] = 0.025f;
            multiLvlUpRate[2] = 0.5f;
            multiLvlFloor[3] = 40f;
            multiLvlCeiling[3] = 50f;
            multiLvlDownRate[3] = 0.025f;
            multiLvlUpRate[3] = 0.4f;
            multiLvlFloor[4] = 50f;
            multiLvlCeiling[4] = 60f;
            multiLvlDownRate[4] = 0.025f;
            multiLvlUpRate[4] = 0.3333f;

            string[,] strings = new string[numMultiplier, numLvlStrings];

            strings[0, 0] = "Nice!";
            strings[0, 1] = "Good one";
            strings[0, 2] = "Cool";
            strings[1, 0] = "Sweet";
            strings[1, 1] = "Awesome";
            strings[1, 2] = "Wicked";
            strings[2, 0] = "Badass";
            strings[2, 1] = "Insane";
            strings[2, 2] = "Dominating";
            strings[3, 0] = "Rampage";
            strings[3, 1] = "Unstoppable";
            strings[3, 2] = "Godlike";
            strings[4, 0] = "OMGWTFBBQ!";
            strings[4, 1] = "Armageddon";
            strings[4, 2] = "Ultra Burnination";
            multiLvlStrings = strings;

            stringRandom = new Random();
        }

        static public ComboLevelInfo GetLevelInfo(int lvl)
        {
            // Both branches assign every field, which C# requires before a struct local can be
            // returned.
            ComboLevelInfo zInfo;
            // lvl must not be negative, and any level from numMultiplier upward falls back to
            // level 0's values; for example, 7 gives floor 0 and ceiling 10.
            if (lvl < numMultiplier)
            {
                zInfo.fCeiling = multiLvlCeiling[lvl];
                zInfo.fFloor = multiLvlFloor[lvl];
                zInfo.fUpRate = multiLvlUpRate[lvl];
                zInfo.fDownRate = multiLvlDownRate[lvl];
            }
            else
            {
                zInfo.fCeiling = multiLvlCeiling[0];
                zInfo.fFloor = multiLvlFloor[0];
                zInfo.fUpRate = multiLvlUpRate[0];
                zInfo.fDownRate = multiLvlDownRate[0];
            }

            return zInfo;
        }

        static public string GetLevelString(int lvl)
        {
            // The random column is drawn before the row is clamped to 0..4, so a level of -2 reads
            // row 0 and a level of 9 reads row 4.
            int nRandom = stringRandom.Next(numLvlStrings);
            if (lvl < 0 || lvl == 0)
                lvl = 0;
            else if (lvl > numMultiplier - 1)
                lvl = numMultiplier - 1;
        
            return multiLvlStrings[lvl, nRandom];
        }
    }
}
