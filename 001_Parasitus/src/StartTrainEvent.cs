/*
 * Starts a train ride once the heroes stand in a trigger box. Until triggered, Update waits for
 * the heroes to be in the box and on the ground. It then resumes the train sound cue, removes the
 * DeleteRect collision object, and takes controls and terrain collision away from the heroes. From
 * then on, each frame moves the train tile and the heroes together at a rising speed. When the
 * distance passes 500, Update hands control back and switches to the TrainRide map.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Rennovia;

namespace Parasitus
{
    public class StartTrainEvent : Event
    {
        Map map;
        RectangleF rect;
        float trainSpeed;
        float totalDistance;
        Tile trainTile;
        Cue train;
        bool triggered;

        public StartTrainEvent(Cue trainCue, Map ownerMap, ObjectLayer objectLayer, string eventName)
            : base(objectLayer, eventName)
        {
            map = ownerMap;
            train = trainCue;
            // A fixed trigger box in map units: x 2412–2668, y 0–256.
            rect = new RectangleF(2412, 0, 256, 256);
            // A direct cast, so an object named TrainTile of any other type throws
            // InvalidCastException.
            trainTile = (Tile)map.FindObject("TrainTile");
            isActive = true;
            triggered = false;
            totalDistance = 0;
        }

        public override void Update()
        {
            if (!isActive)
                return;

            if (!triggered)
            {
                // With two heroes both must overlap the box; only the first two heroes are
                // checked.
                bool check = RectangleF.IsCollision(rect, owner.Heroes[0].Character.Rect.MainRect);
                if (owner.Heroes.Count > 1)
                {
                    if (check)
                        check = RectangleF.IsCollision(rect, owner.Heroes[1].Character.Rect.MainRect);
                }
                if (check)
                {
                    bool onGround = true;
                    foreach (Hero hero in owner.Heroes)
                    {
                        if (!hero.Character.OnGround)
                        {
                            onGround = false;
                            break;
                        }
                    }
                    // If any hero is in the air, the trigger waits for a later frame.
                    if (!onGround)
                        return;

                    train.Resume();
                    triggered = true;
                    RectangleTerrain delRect = (RectangleTerrain)map.FindObject("DeleteRect");
                    if (delRect != null)
                        owner.Terrain.RemoveCollisionObject(delRect);
                    foreach (Hero hero in owner.Heroes)
                    {
                        hero.Controls.Enable = false;
                        // Each hero's terrain mask stays off until the ride ends.
                        hero.Character.BodyMask.TerrainObject.IsActive = false;
                        trainSpeed = 0;
                    }
                }
                else
                    return;
            }

            // Speed grows by 0.05 per unit of time up to 4, and the distance adds the speed before
            // the cap: at speed 3.98 and delta 1 it adds 4.03, then the cap sets the speed to 4.
            float deltaF = owner.TimeDelta * 0.05f;
            trainSpeed += deltaF;
            totalDistance += trainSpeed;
            float speedLimit = 4 * 1;
            if (trainSpeed > speedLimit)
                trainSpeed = speedLimit;
            trainTile.PosX += trainSpeed;
            foreach (Hero hero in owner.Heroes)
            {
                hero.Character.PosX += trainSpeed;
            }

            // After more than 500 units the ride ends: controls and terrain masks are restored and
            // the map changes to TrainRide at (32, 152).
            if (totalDistance > 500)
            {
                isActive = false;
                foreach (Hero hero in owner.Heroes)
                {
                    hero.Controls.Enable = true;
                    hero.Character.BodyMask.TerrainObject.IsActive = true;
                }
                owner.SetCurrentMap(new Vector2(32, 152), "TrainRide", false);
            }
        }
    }
}
