/*
 * Sets up a venom spray through the base settings hook. Particles last 1.5 seconds, take on a
 * large share of the emitter's velocity, spin slowly and swell from 10–25 to 100–200, with a grey
 * colour range.
 */
using Microsoft.Xna.Framework;
using System;

namespace Rennovia
{
    public class VenomSprayParticleSystem : ParticleSystem
    {
        public VenomSprayParticleSystem(SceneManager graphicsManager, Vector3 parallaxScroll, Camera layerCam,
                                        int layerDepth, string layerName)
                                        
            : base(graphicsManager, parallaxScroll, layerCam, layerDepth, layerName)
        {
        }

        /// <summary>
        /// Initializes the settings argument for this particle system.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "venom.png";

            settings.MaxParticles = 100;

            settings.Duration = TimeSpan.FromSeconds(1.5);

            // A sensitivity of 50 makes the emitter's own motion dominate where the spray goes.
            settings.EmitterVelocitySensitivity = 50;

            // Horizontal speed is set from 15 to 30, and the vertical bounds are -8 and -10.
            settings.MinHorizontalVelocity = 15;
            settings.MaxHorizontalVelocity = 30;
            
            settings.MinVerticalVelocity = -8;
            settings.MaxVerticalVelocity = -10;
            
            settings.EndVelocity = 0.75f;

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            byte color = 160;
            byte color3 = 32;
            // The colour range runs from an opaque light grey (160) to a fully transparent dark
            // grey (32).
            settings.MinColor = new Color((int)color, color, color, 255);
            settings.MaxColor = new Color((int)color3, color3, color3, 0);

            settings.MinStartSize = 10;
            settings.MaxStartSize = 25;

            settings.MinEndSize = 100;
            settings.MaxEndSize = 200;
            
            settings.AddDisplacement = Vector3.Zero;
            
            settings.ParticlesPerFrame = 0.25f;
        }
    }
}
