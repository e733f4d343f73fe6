/*
 * Constants tagging save data: a 16-bit game ID plus separate byte values for the game, unlock and
 * settings data formats, each newer format taking the next number in its group.
 */
using System;

namespace Parasitus
{
    public class SaveGameVersion
    {
        /// <summary>
        /// Parasitus's SaveGame ID
        /// </summary>
        public const UInt16 PARASITUS_ID = 58276;

        public const byte VERSION_1_0 = 1;
        public const byte VERSION_1_1 = 2;
        public const byte VERSION_1_2 = 3;
        public const byte VERSION_1_3 = 4;

        public const byte UNLOCKS_1_0 = 49;
        public const byte UNLOCKS_1_1 = 50;

        public const byte SETTINGS_1_0 = 81;
        public const byte SETTINGS_1_1 = 82;
    }
}
