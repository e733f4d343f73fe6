/*
 * Grenade-style shell fired by a hero. It flies in a decelerating arc and detonates on touching
 * terrain. It then burns in place, spraying fire particles and damaging the enemies it overlaps,
 * until a burn timer runs out. Launch arms it, Update is called each frame with the time delta,
 * and Deactivate ends both flight and burn. One particle system is created per shell in the
 * constructor and reused across launches, fed only by explicit AddParticle calls.
 */
using System;
using System.Collections.Generic;
using Rennovia;
using Microsoft.Xna.Framework;
using System.Xml.Linq;

namespace Parasitus
{
    public class LauncherShell
    {
        public Vector3 Pos;
        public bool Launched;

        /// <summary>
        /// True only while in flight, before detonation.
        /// </summary>
        public bool CanDraw { get { return Launched && !detonated; } }

        protected bool shotRight;
        protected CustomParticleSystem particle;
        protected RectangleF mask, flameMask;
        /// <summary>
        /// counter times the burn after detonation and hitCounter the cooldown since the last
        /// damage dealt. yVel is positive upward because Update subtracts it from Pos.Y.
        /// </summary>
        protected float yVel, xVel, yAccel, counter, timeLimit, hitCounter;
        protected bool hitTime, detonated;
        public BasicHero owner;

        public LauncherShell(BasicHero ownerHero)
        {
            owner = ownerHero;
            mask = new RectangleF(0, 0, 4, 4);
            counter = 0;
            Launched = false;
            detonated = false;
            hitTime = false;
            hitCounter = 0;
            string path = StringHelper.Home + "Effects\\explosionfire.xml";
            particle = new CustomParticleSystem(owner.SceneManager, Vector3.Zero,
                owner.ObjectLayer.LayerCamera, 2, owner.Name + "sword_explosion");
            XElement root = RennoviaGlobal.GetRootNode(path);

            particle.Import(root);
            particle.Pos = Vector2.Zero;
            // Particles appear only when AddParticle is called, from Update in flight and from
            // Explode while burning.
            particle.AutoAdding = false;
            particle.Settings.Gravity = Vector3.Zero;
            particle.Settings.MaxStartSize /= 1.5f;
            particle.Settings.MinStartSize /= 1.5f;
            owner.SceneManager.AddLayer(particle);
        }

        public void Deactivate()
        {
            detonated = false;
            Launched = false;
        }

        public void Launch(Vector3 launchPos, bool shootRight)
        {
            shotRight = shootRight; 
            // The shell starts at 5 sideways and 2 upward. Horizontal speed bleeds 0.1 per unit of
            // delta down to zero, which takes 50 units. Vertical speed falls by 0.15 per unit and
            // is capped at 4 downward, which is reached after 40 units.
            yAccel = 0.15f;
            xVel = 5;
            if (!shootRight)
            {
                xVel *= -1;
            }
            yVel = 2;
            Pos = launchPos;
            counter = 0;
            timeLimit = 400 + Gus.NextInt(0, 8) * 100;
            mask.Width = mask.Height = 4;
            Launched = true;
            detonated = false;
            SoundEngine.PlaySound("grenadelaunch");
        }

        protected void Explode()
        {
            if (!detonated)
            {
                return;
            }
            for (int i = 0, iMax = 2; i < iMax; i++)
            {
                int iangleMod = Gus.NextInt(-3, 4);
                // Each of the two particles per frame gets a speed of 48 × 8 = 384 at an angle of
                // -90 plus a random multiple of 5, giving a narrow fan. The shell's X jitters
                // slightly per particle, and the mask follows it.
                Vector3 velocity = new Vector3(MathFunctions.RotateFromOrigin(new Vector2(48, 0), Vector2.Zero, -90 + 5 * iangleMod), 0);
                velocity *= 8;
                Pos.X += (float)Math.Sin(TimeHelper.GetRandTicks * 0.01f) * 0.25f;
                particle.AddParticle(Pos, velocity);
            }
            mask.X = Pos.X - 2;

            // Enemies inside the 4-wide, 64-tall burn mask take 2 damage. Damage then pauses until
            // hitCounter passes 10 units of the owner's delta, so an overlap is not hit every
            // frame.
            if (!hitTime)
            {
                List<TerrainObject> hitChars = owner.Terrain.IsCollidingWithEnemies(mask);

                foreach (TerrainObject col in hitChars)
                {
                    col.OwnerCharacter.ForceTakeDamage(owner, 2, false);
                    hitTime = true;
                    hitCounter = 0;
                }
            }
            else
            {
                hitCounter += owner.timeDelta;
                if (hitCounter > 10)
                {
                    hitTime = false;
                }
            }
            counter += owner.ObjectLayer.TimeDelta;
            int val = (int)counter;
            // The crackle sound plays when the truncated burn time lands on a multiple of 10;
            // after 150 units of burn time the shell deactivates.
            if (val % 10 == 0)
            {
                SoundEngine.PlaySound("firecollision");
            }
            if (counter > 150)
            {
                Deactivate();
            }
        }

        public void Update(float timeDelta)
        {
            if (!Launched)
            {
                return;
            }
            if (detonated)
            {
                Explode();
                return;
            }

            // Move.
            Pos.X += xVel * timeDelta;
            Pos.Y -= yVel * timeDelta;

            // Slow down horizontal acceleration.
            if (shotRight)
            {
                xVel -= 0.1f * timeDelta;
                if (xVel < 0)
                {
                    xVel = 0;
                }
            }
            else
            {
                xVel += 0.1f * timeDelta;
                if (xVel > 0)
                {
                    xVel = 0;
                }
            }
            // Accelerate negatively in the Y direction.
            yVel -= yAccel * timeDelta;
            if (yVel < -4)
            {
                yVel = -4;
            }

            // Update collision mask.
            mask.X = Pos.X - 2;
            mask.Y = Pos.Y - 2;

            particle.AddParticle(Pos, Vector3.Zero);

            // Shells that fall more than 120 past the map's maximum Y are dropped.
            if (Pos.Y > owner.ObjectLayer.CurrentMap.MaxPoint.Y + 120)
            {
                Deactivate();
            }
            TerrainObject ter = owner.Terrain.IsCollidingWithRest(mask);
            if (ter != null)
            {
                // On first terrain contact the shell switches to burning. It sinks 4, and the mask
                // becomes 64 tall, extending upward from the new position; this is the area
                // Explode damages.
                detonated = true;
                Pos.Y += 4;
                mask.Height = 64;
                mask.Y = Pos.Y - mask.Height;
            }

        }
    }
}
