/*
 * Spaces particles evenly along an emitter's path from one frame to the next. Each Update adds the
 * unspent time carried over from before and steps through it at a fixed interval of
 * 1/particlesPerSecond. Each particle is placed at the matching point between the old and new
 * positions, and every particle in the frame gets that frame's average velocity.
 */
using System;
using Microsoft.Xna.Framework;

namespace Rennovia
{
    public class ParticleEmitter
    {
        private ParticleSystem particleSystem;

        private float timeBetweenParticles;

        private Vector3 previousPosition;

        private float timeLeftOver;

        public ParticleEmitter(ParticleSystem particleSystem, float particlesPerSecond, Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;
            // With zero particles per second the interval is infinite, so the loop never runs.
            timeBetweenParticles = 1.0f / particlesPerSecond;
            this.previousPosition = initialPosition;
        }
        
        public void Update(GameTime gameTime, Vector3 newPosition)
        {
            if (gameTime == null)
            {
                throw new ArgumentNullException("gameTime");
            }
            
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // A frame with no elapsed time emits nothing, but the position is still updated below.
            if (elapsedTime > 0)
            {
                Vector3 velocity = (newPosition - previousPosition) / elapsedTime;

                float timeToSpend = timeLeftOver + elapsedTime;

                // Starting negative places the first particle at the moment it was actually due.
                // For example, at 30 per second with 0.01 left over and a 0.05 frame: one particle
                // at mu≈0.467, and 0.0267 carried over.
                float currentTime = -timeLeftOver;

                while
                (
                    timeToSpend > timeBetweenParticles
                )
                {
                    currentTime += timeBetweenParticles;
                    timeToSpend -= timeBetweenParticles;

                    float mu = currentTime / elapsedTime;

                    Vector3 pos = Vector3.Lerp(
                                previousPosition,
                                newPosition,
                                mu);

                    particleSystem.AddParticle(pos, velocity);
                }

                timeLeftOver = timeToSpend;
            }

            previousPosition = newPosition;
        }
    }
}
