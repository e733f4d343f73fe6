/*
 * Pickup that, when collected, turns on bullet time through the inherited owner object rather than
 * through the collecting hero; the constructor passes the base Pickup two fixed vectors.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
{
    public class BulletTimePickup : Pickup
    {
        public BulletTimePickup(Vector2 origPos, ObjectLayer objectLayer)
            : base(origPos, objectLayer, new Vector2(64, 64), new Vector2(11, 16))
        {
        }

        protected override void OnCollect(BipedalCharacter hero)
        {
            owner.EnableBulletTime();
        }
    }
}
