/*
 * Base for rideable entities. Each Update runs the rider's controls when a hero is attached, or
 * the vehicle's own AI otherwise, then copies the vehicle's position to its tile, its mask and its
 * rider.
 */
using Microsoft.Xna.Framework;

namespace Rennovia
{
    /// <summary>
    /// Something a character can ride: it carries its rider about, steered by the rider's controls or by its own AI.
    /// </summary>
    public abstract class Vehicle : Entity2D
    {
        protected ObjectLayer objectLayer;
        protected SceneManager sceneManager;
        protected Terrain terrain;
        protected Tile vehicleTile;
        protected RectangleTerrain mask;
        protected GameControls controls;

        protected FrameCharacter rider;
        protected Vector2 riderDeviation;

        public Vehicle(ObjectLayer objLayer)
        {
            objectLayer = objLayer;
            sceneManager = objLayer.SceneManager;
            terrain = objLayer.Terrain;
            // LoadTile runs before a subclass's constructor body, so it cannot rely on fields that
            // body sets. It must create vehicleTile and mask, which Update uses.
            LoadTile();
        }

        public abstract void LoadTile();
        public abstract void HandleAI();
        public abstract void HandleControls();

        public bool Attach(FrameCharacter character, Vector2 deviation)
        {
            // A vehicle takes one rider, and a second Attach returns false. Only a Hero brings
            // controls; any other rider leaves the vehicle to HandleAI.
            if (rider != null)
                return false;

            rider = character;
            riderDeviation = deviation;
            if (character is Hero)
                controls = ((Hero)character).Controls;
            return true;
        }

        public virtual void Update()
        {
            if (controls != null)
                HandleControls();
            else
                HandleAI();

            vehicleTile.Pos = pos;
            mask.Pos = pos;
            if (rider != null)
                rider.Pos = pos + riderDeviation;
        }
    }
}
