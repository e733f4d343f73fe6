/*
 * Sets up a smoke effect through the base settings hook. Each puff lasts four seconds, drifts with
 * some random horizontal and vertical speed, has a gravity of -20 on Y, spins slowly and swells
 * from 10 to 100–200.
 */
using Microsoft.Xna.Framework;
using System;

namespace Rennovia
{
    public class ExplosionSmokeParticleSystem : ParticleSystem
    {
        public ExplosionSmokeParticleSystem(SceneManager graphicsManager, Vector3 parallaxScroll, Camera layerCam,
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

            settings.MaxParticles = 200;

            settings.Duration = TimeSpan.FromSeconds(4.0);

            settings.MinHorizontalVelocity = 0.0f;
            // Horizontal speed ranges from 0 to 50, and vertical from -10 to 50, so most puffs
            // lean one way.
            settings.MaxHorizontalVelocity = 50.0f;
            
            settings.MinVerticalVelocity = -10.0f;
            settings.MaxVerticalVelocity = 50.0f;
            
            settings.Gravity = new Vector3(0, -20, 0);

            settings.EndVelocity = 0.0f;

            // The tint stays between light grey and white.
            settings.MinColor = Color.LightGray;
            settings.MaxColor = Color.White;
            
            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;
            
            settings.MinStartSize = 10.0f;
            settings.MaxStartSize = 10.0f;

            // The end size is 10 to 20 times the fixed start size of 10.
            settings.MinEndSize = 100;
            settings.MaxEndSize = 200;
        }
    }
}
