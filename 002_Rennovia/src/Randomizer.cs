/*
 * Gives random integers that try not to repeat the last recorded result, using one shared Random
 * and a static history list; the first call to NextInt creates both through Init.
 */
using System;
using System.Collections.Generic;

namespace Rennovia
{
    public class Gus
    {
        protected static bool initialized = false;

        public static int Odds = 2;

        protected static List<int> randomResults;
        protected static Random randomGenerator;

        protected static int ranCount
        {
            get { return randomResults.Count; }
        }

        public static void Init()
        {
            randomResults = new List<int>();
            randomGenerator = new Random();
            initialized = true;
        }

        /// <summary>
        /// Gets a random integer inclusive of min and exclusive of max,
        /// retrying up to Odds times to avoid repeating the last recorded result.
        /// </summary>
        public static int NextInt(int min, int max)
        {
            if (!initialized) Init();

            // Example with Odds 2 and a last recorded value of 3: a first draw of 4 is returned at
            // once and isn't recorded; a first draw of 3 loops, and the second draw is recorded
            // and returned even if it is 3 again. If Odds is 0 or less the loop never runs and 0
            // is returned.
            for (int i = 0; i < Odds; i++)
            {
                int ranNum = randomGenerator.Next(min, max);

                if (Odds - i <= 1 || ranCount < 1)
                {
                    return Result(ranNum);
                }

                if (ranNum != randomResults[ranCount - 1])
                {
                    return ranNum;
                }
            }

            return 0;
        }

        protected static int Result(int result)
        {
            randomResults.Add(result);
            return result;
        }
    }
}
