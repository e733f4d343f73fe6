/*
 * Moves a bike vehicle from directional controls with a short ramp-up in speed. It also adds a
 * constant sine wobble, so the bike bobs even when idle. LoadTile must run before play so that the
 * tile and the collision mask exist.
 */
using System;
using Rennovia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Parasitus
{
    public class Bike : Vehicle
    {
        protected const float bikeAccel = 0.75f;
        protected const float topSpeed = 2f;

        protected float bikeSpeed;

        public Bike(ObjectLayer objLayer)
            : base(objLayer)
        {
            bikeSpeed = 0f;
        }

        public override void LoadTile()
        {
            Texture2D newBitmap = base.sceneManager.Media.CreateTexture2DFromFile("Bitmaps\\bike.png");
            vehicleTile = new Tile(objectLayer.VehicleTileLayer, newBitmap, new Rectangle(0, 0, 96, 64), new Vector2(0, 0), new Vector3(32), new Vector2(1, 1), new Vector3(0, 0, 0), false, false);

            objectLayer.VehicleTileLayer.AddTile(vehicleTile);

            mask = new RectangleTerrain(1, new Vector2(64, 16));
            terrain.AddCollisionObject(mask);
            mask.IsActive = false;
            mask.IgnoreGravity = true;
        }
        public override void HandleAI()
        {
        }
        public override void HandleControls()
        {
            HandleMovement();
        }

        /// <summary>
        /// Speed grows by 0.75 per frame while any direction is held and is capped at 2. Releasing
        /// every direction resets it to 0.75, not 0. Movement uses the speed from before this
        /// frame's increase. From construction, the first held frame moves 0, then 0.75, 1.5 and 2
        /// pixels.
        /// </summary>
        protected void HandleMovement()
        {
            bool moveBike = false;
            if (controls["left", true]) { PosX -= bikeSpeed; moveBike = true; }
            if (controls["right", true]) { PosX += bikeSpeed; moveBike = true; }
            if (controls["up", true]) { PosY -= bikeSpeed; moveBike = true; }
            if (controls["crawl", true]) { PosY += bikeSpeed; moveBike = true; }

            if (moveBike)
            {
                bikeSpeed += bikeAccel;
            }
            else
            {
                bikeSpeed = bikeAccel;
            }
            
            if (bikeSpeed > topSpeed)
            {
                bikeSpeed = topSpeed;
            }
            // The wobble runs on every call whatever the input: X swings by 0.2 at a quarter of
            // the tick rate and Y by 0.4 at half of it.
            PosX += (float)Math.Sin((TimeHelper.GetTotalTicks*0.25f)) * 0.2f;
            PosY += (float)Math.Sin((TimeHelper.GetTotalTicks*0.5f)) * 0.4f;
        }

    }
}
