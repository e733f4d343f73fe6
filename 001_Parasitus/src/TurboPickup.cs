/*
 * Pickup that, when collected, casts the collecting character to BasicHero and switches it into
 * turbo mode; a character of any other type makes the cast throw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
{
    public class TurboPickup : Pickup
    {
        public TurboPickup(Vector2 origPos, ObjectLayer objectLayer)
            : base(origPos, objectLayer, new Vector2(96, 0), new Vector2(14, 17))
        {
        }

        protected override void OnCollect(BipedalCharacter hero)
        {
            ((BasicHero)hero).SetTurboMode();
        }
    }
}
