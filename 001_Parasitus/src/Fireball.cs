/*
 * A projectile owned by a Weapon that falls under gravity, trails particles in flight and bursts
 * into a ring of flame when it explodes. Launch arms it at a start position and direction. Each
 * Update then moves it, checks its distance from the owner's character, advances any explosion and
 * tests an 8×8 collision rectangle against terrain and enemies. Deactivate turns a flight into an
 * explosion, dealing 5 damage either to the enemies hit directly or to those inside a 96×96 area.
 * launchCounter is shared between flight and explosion and resets to 0 when the explosion starts;
 * the particle layer joins the scene only through AddToScene.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Rennovia;

namespace Parasitus
{
    public class Fireball
    {
        /// <summary>
        /// Explosion length in launchCounter units; once the counter passes it after an explosion,
        /// the fireball becomes inactive.
        /// </summary>
        protected const int flameLife = 10;

        protected FireballParticleSystem fire;
        protected Vector3 pos;
        protected Vector3 dir;
        protected RectangleF gren;
        /// <summary>
        /// A 96×96 area used for splash damage when an explosion is not caused by a direct enemy
        /// hit.
        /// </summary>
        protected RectangleF explosionMask;
        public Vector3 Pos
        {
            get { return pos; }
        }
        public Vector2 Dir
        {
            get { return new Vector2(dir.X, dir.Y); }
        }
        protected bool isActive;
        public bool IsActive
        {
            get { return isActive; }
        }

        protected bool hasExploded;
        public bool HasExploded
        {
            get { return hasExploded; }
        }

        protected float launchCounter;
        protected Weapon owner;

        public bool DisableGravity
        {
            get;
            set;
        }

        public Fireball(Weapon ownerGun)
        {
            isActive = false;
            fire = new FireballParticleSystem(ownerGun.SceneManager, Vector3.Zero, ownerGun.Camera, 2, "Fireball_Coat", "");
           
            this.owner = ownerGun;

            // An 8×8 collision rectangle kept at the fireball's position.
            gren = new RectangleF(0, 0, 8, 8);

            this.explosionMask = new RectangleF(0, 0, 96, 96);

            fire.Reinitialize();
            DisableGravity = false;
            fire.AutoAdding = false;
        }

        public void AddToScene()
        {
            owner.SceneManager.AddLayer(fire);
        }

        public void RemoveFromScene()
        {
            owner.SceneManager.RemoveLayer(fire);
        }

        public void Launch(Vector3 startPos, Vector3 direction)
        {
            // A fireball already in flight or exploding ignores new launches.
            if (isActive)
            {
                return;
            }

            hasExploded = false;
            isActive = true;

            pos = startPos;
            dir = direction;
            launchCounter = 0;

            for (int i = 0, n = 4; i < n; i++)
            {
                fire.AddParticle(pos, Vector3.Zero);
            }

            gren.Pos = new Vector2(pos.X, pos.Y);
        }

        protected void CheckBounds()
        {
            // Drifting more than 380 units horizontally from the owner's character centre triggers
            // an explosion with area damage.
            if (IsActive && (Math.Abs(Pos.X - owner.OwnerCharacter.CentrePos.X) > 380))
            {
                Deactivate(null);
            }
        }

        public void CheckCollision()
        {
            if (!hasExploded)
            {
                TerrainObject terObj = owner.Terrain.IsCollidingWithRest(gren);

                // Hitting terrain explodes the fireball, and the explosion mask then finds the
                // enemies that take splash damage.
                if (terObj != null)
                {
                    Deactivate(null);
                    return;
                }
                else
                {
                    // An empty list makes Deactivate return without exploding, so missing both
                    // terrain and enemies keeps the fireball flying; a non-empty list damages only
                    // those enemies.
                    List<TerrainObject> enemyHits = owner.Terrain.IsCollidingWithEnemies(gren);
                    Deactivate(enemyHits);
                }
            }
        }

        public void Update()
        {
            if (!isActive)
            {
                return;
            }

            if (!hasExploded)
            {
                if (!DisableGravity)
                {
                    // Gravity adds 0.1 per time unit to the vertical speed: at TimeDelta 1, a
                    // starting Y speed of 0 becomes 0.1, 0.2 and 0.3 over three updates.
                    dir.Y += 0.1f * owner.ObjectLayer.TimeDelta;
                }

                pos += dir * owner.ObjectLayer.TimeDelta;

                gren.Pos = new Vector2(pos.X, pos.Y);

                for (int i = 0, n = 2; i < n; i++)
                {
                    fire.AddParticle(pos, Vector3.Zero);
                }
            }

            // An explosion started by CheckBounds is processed by HandleExploded in the same
            // update; one started by CheckCollision is processed from the next update.
            CheckBounds();
            HandleExploded();
            CheckCollision();

            // Counts flight time before an explosion and explosion time after it, using the
            // character's timeDelta rather than the layer's.
            launchCounter += owner.OwnerCharacter.timeDelta;

            if (hasExploded)
            {
                gren.Pos = new Vector2(pos.X, pos.Y);
            }
        }
        
        public void HandleExploded()
        {
            if (!hasExploded)
            {
                return;
            }

            Vector3 move = new Vector3();

            for (int j = 0; j < 360; j += 45)
            {
                // Eight directions, one every 45 degrees starting from UnitY, each with speed 3.
                move = new Vector3(MathFunctions.RotateFromOrigin(Vector2.UnitY, Vector2.Zero, j), 0) * 3.0f;

                for (int i = 0, n = 1; i < n; i++)
                {
                    // Particles spawn on a ring of radius 3 × launchCounter, so at counter 4 they
                    // appear 12 units from the centre and move outward.
                    fire.AddParticle(pos + (move * launchCounter), move);
                }
            }

            // With flameLife 10, the explosion lasts until launchCounter exceeds 10.
            if (launchCounter > flameLife)
            {
                hasExploded = false;
                isActive = false;
            }
        }

        public void Deactivate(List<TerrainObject> list)
        {
            // Only an active fireball that has not yet exploded can explode, so repeated calls in
            // one update do nothing.
            if (hasExploded || !isActive)
            {
                return;
            }
            if (list != null && list.Count <= 0)
            {
                return;
            }

            hasExploded = true;
            launchCounter = 0;
            
            // Centres the 96×96 area on the collision rectangle's corner: with gren at (100, 50),
            // the mask starts at (52, 2).
            explosionMask.X = gren.X - (explosionMask.Width/2);
            explosionMask.Y = gren.Y - (explosionMask.Height / 2);

            SoundEngine.PlaySound("GrenadeLauncherExplosion");

            if (list == null)
            {
                list = owner.Terrain.IsCollidingWithEnemies(explosionMask);
            }

            foreach (TerrainObject to in list)
            {
                // Each hit object's owner must be a BipedalCharacter; the cast throws otherwise.
                BipedalCharacter enemy = (BipedalCharacter)to.OwnerCharacter;

                // Enemies already down take no damage and add no score.
                if (enemy.IsDown)
                {
                    continue;
                }

                // Health from before the hit is passed to the score combo together with the 5
                // damage.
                float old = enemy.Health;
                float explosionDamage = 5.0f;
                enemy.ForceTakeDamage(owner.OwnerCharacter, explosionDamage, false);
               
                owner.HandleScoreCombo(enemy, explosionDamage, old, true);
            }
        }
    }
}
