/*
 * A pickup that takes the 18x14 region at (64, 96) of the HUD texture and, on collection, calls
 * AddHealth with the hero's MaxHealth.
 */
using Microsoft.Xna.Framework;

namespace Rennovia
{
    public class HealthPickup : Pickup
    {
        public HealthPickup(Vector2 origPos, ObjectLayer objectLayer)
            : base(origPos, objectLayer, new Vector2(64.0f, 96.0f), new Vector2(18, 14)) { }

        protected override void OnCollect(BipedalCharacter hero)
        {
            int oldHealth = (int)hero.MaxHealth;
            int healthToAdd = (int)hero.MaxHealth;
            hero.AddHealth(hero.MaxHealth);
        }
    }
}
