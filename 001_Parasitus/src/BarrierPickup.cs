/*
 * Pickup that, when collected, casts the collecting character to BasicHero and activates its
 * barrier; a character of any other type makes the cast throw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
{
    public class BarrierPickup : Pickup
    {
        public BarrierPickup(Vector2 origPos, ObjectLayer objectLayer)
            : base(origPos, objectLayer, new Vector2(96, 32), new Vector2(13, 16))
        {
        }

        protected override void OnCollect(BipedalCharacter hero)
        {
            ((BasicHero)hero).ActivateBarrier();
        }
    }
}
