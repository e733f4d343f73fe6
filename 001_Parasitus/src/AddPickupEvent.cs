/*
 * A one-shot event that places a named pickup at a stored position: the first active Update asks
 * the owner's PickupLayer to add it and then clears isActive.
 */
using Microsoft.Xna.Framework;
using Rennovia;

namespace Parasitus
{
    public class AddPickupEvent : Event
    {
        string pickupName;

        public AddPickupEvent(Vector2 pos, ObjectLayer objectLayer, string pickupType, string name)
            : base(objectLayer, name)
        {
            // This pos is the inherited Event field, which Update passes to the pickup layer.
            this.pos = pos;
            pickupName = pickupType;
        }

        public override void Update()
        {
            if (!isActive)
                return;

            owner.PickupLayer.AddPickup(pos, pickupName);
            isActive = false;
        }
    }
}
