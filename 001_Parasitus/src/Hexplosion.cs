/*
 * Emits a repeating burst of fire particles around a character. Each cycle picks a position near
 * the owner's centre and waits startDev time units. It then adds four particles on every update
 * until duration more has passed, when the counter resets and a new position is chosen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
{
    /// <summary>
    /// Particle explosion.
    /// </summary>
    public class Hexplosion : Entity3D
    {
        #region Variables

        protected ParticleSystem fire;
        protected float duration = 10;
        protected float counter;

        protected float startDev;

        protected Vector2 spread;

        protected Vector3 topLeft = new Vector3(-1, -1, 0);
        protected Vector3 topRight = new Vector3(1, -1, 0);
        protected Vector3 botRight = new Vector3(1, 1, 0);
        protected Vector3 botLeft = new Vector3(-1, 1, 0);

        protected BipedalCharacter owner;

        #endregion Variables

        #region Housekeeping

        /// <summary>
        /// FindPos runs before spread is assigned, so this first placement passes zero bounds to
        /// Gus.NextInt.
        /// </summary>
        public Hexplosion(ParticleSystem particles, BipedalCharacter ownerCharacter, Vector2 explodeSpread, float start)
        {
            owner = ownerCharacter;
            this.FindPos();

            startDev = start; 

            spread = explodeSpread;

            fire = particles;

            float size = 10f;

            // The corner offsets become ±10 on X and Y, and AddFire passes one offset per
            // particle, for example (-10, -10, 0) for the top left.
            topLeft = new Vector3(-size, -size, 0);
            topRight = new Vector3(size, -size, 0);
            botRight = new Vector3(size, size, 0);
            botLeft = new Vector3(-size, size, 0);
        }

        protected void FindPos()
        {
            Pos = new Vector3(owner.CentrePos, 0);
            // The offset bounds are truncated to int, so a spread of (7.9, 3.2) gives bounds of ±7
            // on X and ±3 on Y.
            Pos += new Vector3(Gus.NextInt((int)-spread.X, (int)spread.X), Gus.NextInt((int)-spread.Y, (int)spread.Y), 0);
        }

        #endregion Housekeeping

        public void Update(float timeDelta)
        {
            // A counter of zero marks the start of a cycle, which is either the first update or
            // the update just after the reset below.
            if (counter == 0)
                this.FindPos();

            counter += timeDelta;

            if (counter > startDev)
                AddFire();

            if (counter > duration + startDev)
            {
                counter = 0;
            }
        }

        protected void AddFire()
        {
            fire.AddParticle(Pos, topLeft);
            fire.AddParticle(Pos, topRight);
            fire.AddParticle(Pos, botLeft);
            fire.AddParticle(Pos, botRight);

        }




    }
}
