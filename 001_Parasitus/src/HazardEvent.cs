/*
 * Wraps a damaging Hazard with the given position, size and damage; Update advances it on every
 * call without checking isActive.
 */
using Microsoft.Xna.Framework;
using Rennovia;

namespace Parasitus
{
    public class HazardEvent : Event
    {
        protected Hazard hazard;
        public HazardEvent(Vector2 pos, Vector2 dim, int damage, ObjectLayer objectLayer, string name)
            : base(objectLayer, name)
        {
            hazard = new Hazard(objectLayer, pos, dim, damage);
        }

        public override void Update()
        {
            hazard.Update();
        }


    }
}
