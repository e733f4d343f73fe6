/*
 * Declares four hero-specific integer state IDs, 5 through 8, on a State subclass.
 */
using Microsoft.Xna.Framework;
using Rennovia;

namespace Parasitus
{
    public class HeroStates : State
    {
        public const int wallSlide = 5;
        public const int flip = 6;
        public const int blocking = 7;
        public const int bail = 8;
    }
}
