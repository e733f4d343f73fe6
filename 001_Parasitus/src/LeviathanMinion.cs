/*
 * Drives one particle effect, owned by a Leviathan, that moves toward the nearest hero in short
 * legs. Activate places and lights the effect and picks a direction. Update, called each frame,
 * adds a small wobble, moves along the direction once the first leg is over, re-aims whenever its
 * counter passes 200, and checks for a hero hit on the other frames. After eight re-aims, or on a
 * hit, emission stops. The minion reports inactive only after another 100 time units, which lets
 * the emitted particles play out. Destroy ends the minion at once.
 */
using System;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Rennovia;

namespace Parasitus
{
    public class LeviathanMinion
    {
        protected const int maxIterations = 8;

        protected CustomParticleSystem effect;

        protected Leviathan owner;

        // Direction for particle
        protected Vector2 direction;

        // Handy rectangle
        private RectangleF rect;

        // Amount of time particle active
        protected float counter;

        /// <summary>
        /// Number of re-aims so far. While it is 0 the effect only wobbles in place.
        /// </summary>
        protected int iterations;

        protected bool isActive;

        public bool IsActive
        {
            get { return isActive; }
        }


        /// <summary>
        /// Initializes minion
        /// </summary>
        /// <param name="leviathan">minion owner</param>
        public LeviathanMinion(Leviathan leviathan)
        {
            owner = leviathan;
            string filename = StringHelper.Home + @"Effects\\" + "bluecell.xml";

            XElement root = RennoviaGlobal.GetRootNode(filename);

            effect = new CustomParticleSystem(owner.SceneManager, 
                                              Vector3.Zero, 
                                              owner.ObjectLayer.LayerCamera, 
                                              2, 
                                              owner.Name + "minion");

            effect.Import(root);

            owner.SceneManager.AddLayer(effect);

            effect.AutoAdding = false;

            isActive = false;

            // An 8×8 hit box. CheckCollision recentres it on the effect before each test.
            rect = new RectangleF(0, 0, 8, 8);
        }


        /// <summary>
        /// Activates minion
        /// </summary>
        /// <param name="pos">position of activation</param>
        public void Activate(Vector2 pos)
        {
            // A minion still in flight, or still fading out, ignores further activation.
            if (isActive) { return; }

            effect.Pos = pos;

            effect.AutoAdding = true;
            counter = 0;

            iterations = 0;
            isActive = true;

            SetDirection();
        }


        /// <summary>
        /// Sets/Resets direction based on the hero it should move towards
        /// </summary>
        protected void SetDirection()
        {
            // zero particle gravity
            Vector2 grav = Vector2.Zero;

            Hero h = null;

            // slight tweak to direction to add variety
            int maxVar = 64;
            // The closest-hero lookup starts from a point randomly offset by up to 64 units on
            // each axis, so minions do not all aim at exactly the same spot.
            Vector2 dirOff = new Vector2(Gus.NextInt(-maxVar, maxVar), Gus.NextInt(-maxVar, maxVar));
            owner.ObjectLayer.DistFromClosestHero(effect.Pos + dirOff, ref direction, ref h);

            
            direction.Normalize();
            direction *= 120;
            effect.Settings.Gravity = new Vector3(grav, 0);
            // A random start between -50 and 50 makes the next leg last 150 to 250 time units
            // before the counter passes 200.
            counter = Gus.NextInt(-50, 50);
        }

        
        /// <summary>
        /// Update minion
        /// </summary>
        public void Update()
        {
            // Once emission has stopped, wait 100 time units before reporting inactive so the
            // particles already emitted can finish.
            if (!effect.AutoAdding)
            {
                counter += owner.ObjectLayer.TimeDelta;
                if (counter > 100)
                {
                    isActive = false;
                }

                return;
            }
            
            float f = 0.005f;
            float magnitude = 0.2f;

            // Jitter of at most 0.2 on each axis, driven by a tick value.
            effect.Pos += new Vector2((float)Math.Sin(TimeHelper.GetRandTicks * f) * magnitude,
                                      (float)Math.Cos(TimeHelper.GetRandTicks * f) * magnitude);


            // Movement starts only after the first re-aim, at 2 units per time unit along the
            // normalized direction.
            if (iterations != 0)
            {
                float mod = owner.ObjectLayer.TimeDelta * 2;

                effect.Pos += Vector2.Normalize(direction) * mod;
            }
            counter += owner.ObjectLayer.TimeDelta;
            if (counter > 200)
            {
                SetDirection();
                iterations++;
                // The eighth re-aim ends the flight.
                if (iterations >= 8)
                {
                    Disable();
                    return;
                }
            }
            else
            {
                // No collision test is made on a frame that re-aims.
                CheckCollision();
            }
        }


        protected void Disable()
        {
            effect.AutoAdding = false;
            counter = 0;
        }


        public void Destroy()
        {
            effect.AutoAdding = false;
            counter = 0;
            isActive = false;
        }


        protected void CheckCollision()
        {
            rect.X = effect.PosX - 4;
            rect.Y = effect.PosY - 4;
            Character c = owner.Terrain.IsCollidingWithHero(rect);

            float dmg = 5;

            if (c != null)
            {
                // killed starts true, so a blocked hit also removes the minion. It stays false
                // only when an unblocked hit's TakeDamage returns false.
                bool killed = true;
                BasicHero hero = (BasicHero)c;
                if (!hero.TryBlock(effect.Pos, dmg))
                {
                    killed = c.TakeDamage(null, dmg, true);
                }

                if (killed)
                {
                    SoundEngine.PlaySound("firecollision");
                    Disable();
                }
            }

        }
    }
}
