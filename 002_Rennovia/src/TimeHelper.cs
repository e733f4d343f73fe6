using System;
using Microsoft.Xna.Framework;

namespace Rennovia
{
    public class TimeHelper 
    {
        private static GameTime gameTime;
        
        private static int ticks;
        private static int randTicks;
        
        private static TimeSpan elapsedGameTime;
        
        public static float GlobalDelta = 1.0f;
        
        public static GameTime GameTime
        {
            get { return gameTime; }
            set { gameTime = value; }
        }

        public static int GetTotalTicks
        {
            get { return ticks; }
        }
        
        public static int GetRandTicks
        {
            // Post-increment, so every read returns a different value.
            get { return randTicks++; }
        }

        public static float GetFrametime
        {
            // TimeSpan ticks are 100 ns, so multiplying by 0.0001 gives milliseconds. Example:
            // 166,667 ticks gives 16.67.
            get { return elapsedGameTime.Ticks * 0.0001f; }
        }

        public static void InitializeTimer()
        {
            // A new GameTime has zero total time, so both counters start at 0.
            GameTime = new GameTime();

            //For major optimisation, I really need to get rid of this
            //By the next test it should be done, but for now because the calls
            //are spread throughout enemy classes, we're going to keep it going
            //along with the random callers
            randTicks = ticks = (int)GameTime.TotalGameTime.Ticks;
        }

        public static void Start()
        {
            
        }

        public static void UpdateTime()
        {
            // ticks counts calls to UpdateTime, not elapsed time.
            ticks++;
            randTicks++;
            // GameTime must be non-null, which InitializeTimer ensures.
            elapsedGameTime = gameTime.ElapsedGameTime;
        }
    }
}
