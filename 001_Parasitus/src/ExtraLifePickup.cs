/*
 * Pickup that, when collected, casts the collecting character to BasicHero and adds a life to it;
 * a character of any other type makes the cast throw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
{
    public class ExtraLifePickup : Pickup
    {
        public ExtraLifePickup(Vector2 origPos, ObjectLayer objectLayer)
            : base(origPos, objectLayer, new Vector2(96, 64), new Vector2(14, 16))
        {
        }

        protected override void OnCollect(BipedalCharacter hero)
        {
            ((BasicHero) hero).AddLife();
        }
    }
}
