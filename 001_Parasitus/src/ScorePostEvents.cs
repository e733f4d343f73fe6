/*
 * Shared score and input types: ComboLevelInfo holds a floor, a ceiling and up and down rates;
 * ButtonPress names Normal, Alternate, Both and Down; ShotType numbers a standard shot and two
 * alternates from 0 to 2.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Rennovia;

namespace Parasitus
{
    //struct used for telling different times when score should be displayed
    public struct ComboLevelInfo
    {
        public float fFloor;
        public float fCeiling;
        public float fUpRate;
        public float fDownRate;
    }
    public enum ButtonPress
    {
        Normal,
        Alternate,
        Both,
        Down
    };

    public enum ShotType
    {
        Standard = 0,
        Alternate = 1,
        SecondAlternate = 2
    };
}
