/*
 * Adds a fireball particle layer to the map at construction. Once activated with a position
 * string, it emits a growing ring of fire on each frame for a fixed number of frames.
 */
using Microsoft.Xna.Framework;

namespace Rennovia
{
    /// <summary>
    /// This simple event will create a particle layer and provide
    /// the pretty flames for the greande launcher
    /// </summary>
    public class ParticleExplosionEvent : Event
    {
        protected const int flameLife = 50;

        Vector2 spawnPoint;
        protected FireballParticleSystem fire;

        protected bool lightUpScreen;

        protected int launchCounter;

        protected bool isFinished;
        private string flameCol;

        public override bool IsActive
        {
            // This event can always be updated
            get { return true; }
        }

        public ParticleExplosionEvent(ObjectLayer objectLayer, string eventName, string eventParams,  
            Vector3 parallax, int depth, Vector2 sourcePos, string flameColour, bool lightScreen)
            : base(objectLayer, eventName)
        {
            flameCol = flameColour;
            spawnPoint = sourcePos;

            fire = new FireballParticleSystem(sceneManager, parallax, camera, depth, 
                eventName + "_FireballLayer", "purple");

            fire.AutoAdding = false;

            objectLayer.CurrentMap.AddLayer(fire);
            isActive = false;
            isFinished = false;
            lightUpScreen = lightScreen;
        }

        /// <summary>
        /// Does nothing while the fire layer is paused. Otherwise eventParams is parsed into the
        /// spawn point by MathFunctions.Vector2FromString and the ring restarts from radius 0.
        /// </summary>
        public override void Activate(string eventParams)
        {
            //Make sure we're not paused
            if (fire.TimeMultiplier == 0.0f)
                return;

            spawnPoint = MathFunctions.Vector2FromString(eventParams);
            launchCounter = 0;

            // When set, each activation also plays the explosion sound and resets bloom.
            if(lightUpScreen)
            {
                SoundEngine.PlaySound("GrenadeLauncherExplosion");
                sceneManager.Bloom.Reset();
            }
            base.Activate(eventParams);
        }

        public override void Update()
        {
            if (!isActive)
                return;

            Vector3 dir;
            dir = new Vector3();
            Vector3 initPos = new Vector3(spawnPoint, 0);

            // Eight directions, 0 to 315 degrees in steps of 45, rotated from UnitY, with four
            // particles each. At launchCounter 10 every particle starts 10 units from the spawn
            // point along its direction.
            for (int i = 0; i < 360; i += 45)
            {
                dir = new Vector3(MathFunctions.RotateFromOrigin(
                    Vector2.UnitY, Vector2.Zero, i), 0);
                
                for (int j = 0; j < 4; j++)
					fire.AddParticle(initPos + (dir * launchCounter), dir);
            }

            launchCounter++;

            // Counter values 0 through 50 each emit a ring, and the event stops once the counter
            // reaches 51, which makes 51 rings of 32 particles each.
            if (launchCounter > flameLife)
            {
                isActive = false;
                isFinished = true;
            }
        }
    }
}
