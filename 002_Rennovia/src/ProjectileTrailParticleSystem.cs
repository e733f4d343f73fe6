/*
 * Sets up a long smoke trail through the base settings hook. It allows up to 1000 particles, each
 * lasting about three seconds with some random variation, with little velocity of its own, a slow
 * spin and growth from 2–4 to 5–15.
 */
using Microsoft.Xna.Framework;
using System;

namespace Rennovia
{
    public class ProjectileTrailParticleSystem : ParticleSystem
    {
        public ProjectileTrailParticleSystem(SceneManager graphicsManager, Vector3 parallaxScroll, Camera layerCam,
                                             int layerDepth, string layerName)
                                        
            : base(graphicsManager, parallaxScroll, layerCam, layerDepth, layerName)
        {
        }

        /// <summary>
        /// Initializes the settings argument for this particle system.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "smoke.png";

            settings.MaxParticles = 1000;

            settings.Duration = TimeSpan.FromSeconds(3);

            // DurationRandomness of 1.5 gives particle lifetimes a wide spread around three
            // seconds.
            settings.DurationRandomness = 1.5f;

            // Only a tenth of the emitter's velocity is passed on to the particles.
            settings.EmitterVelocitySensitivity = 0.1f;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 1;
            
            settings.MinVerticalVelocity = -1;
            settings.MaxVerticalVelocity = 1;

            // The colour range runs from an opaque blue-grey to a half-transparent white.
            settings.MinColor = new Color(64, 96, 128, 255);
            settings.MaxColor = new Color(255, 255, 255, 128);

            settings.MinRotateSpeed = -4;
            settings.MaxRotateSpeed = 4;

            settings.MinStartSize = 2;
            settings.MaxStartSize = 4;

            settings.MinEndSize = 5;
            settings.MaxEndSize = 15;
        }
    }
}
