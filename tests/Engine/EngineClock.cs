using System;
using Microsoft.Xna.Framework;
using Rennovia;

namespace ParasitusTests
{
    /// <summary>
    /// Sets the frame time the engine's layers read, as the game's Update does each frame.
    /// </summary>
    static class EngineClock
    {
        /// <summary>
        /// Total time is zero and elapsed time is the given seconds. UpdateTime must follow, so
        /// values derived from GameTime catch up.
        /// </summary>
        public static void Step(double seconds)
        {
            TimeHelper.GameTime = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
            TimeHelper.UpdateTime();
        }
    }
}
