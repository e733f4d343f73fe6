/*
 * A layer that holds pickups created by PickupFunction from a position and a name. It updates each
 * pickup before the base layer update and can dispose and drop all of them at once.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    public class PickupLayer : Layer
    {
        private ObjectLayer owner;
        private List<Pickup> pickups;

        public CreatePickupFunction PickupFunction { get; set; }

        public PickupLayer(ObjectLayer objectLayer, Camera camera)
            : base(objectLayer.SceneManager, Vector3.Zero, camera, int.MinValue, "Pickup_Layer")
        {
            owner = objectLayer;
            pickups = new List<Pickup>();
            instanceable = false;
        }

        public override void Update()
        {
            foreach (Pickup p in pickups)
                p.Update();
            base.Update();
        }

        public void ClearPickups()
        {
            foreach (Pickup p in pickups)
                p.Dispose();
            pickups.Clear();
        }

        public void AddPickup(Vector2 pos, string name)
        {
            // If no factory is set, or the factory returns null, the call adds nothing.
            if (PickupFunction == null)
                return;

            Pickup p = PickupFunction(pos, name);

            if(p != null)
                pickups.Add(p);
        }
    }
}
