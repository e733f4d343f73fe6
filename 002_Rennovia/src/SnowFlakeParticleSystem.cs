/*
 * Particle settings for snow, with the texture and size chosen by the constructor's crystal flag.
 * InitializeSettings reads isCrystal, which the constructor assigns before it calls Initialize.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    /// <summary>
    /// The SnowFlake thing
    /// </summary>
    public class SnowFlakeParticleSystem : ParticleSystem
    {
        protected bool isCrystal;
        public SnowFlakeParticleSystem(SceneManager graphicsManager, Vector3 parallaxScroll,
            Camera layerCam, int layerDepth, string layerName, bool crystal)
            : base(graphicsManager, parallaxScroll, layerCam, layerDepth, layerName) 
        {
            isCrystal = crystal;
            Initialize();
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            if(isCrystal)
                settings.TextureName = "snowcrystal.png";
            else
                settings.TextureName = "snowflake.png";

            // Up to 2400 particles, emitted at 32 per frame, with a base duration of half a
            // second.
            settings.MaxParticles = 2400;
            

            settings.Duration = TimeSpan.FromSeconds(0.5);
            settings.DurationRandomness = 1.0f;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 300;

            settings.MinVerticalVelocity = -80;
            settings.MaxVerticalVelocity = 80;

            settings.Gravity = new Vector3(0, 10, 0);

            byte alpha = 255;
            byte low = 60;

            // Colours range from (60, 60, 60, 60) to fully opaque white, so particles vary in both
            // brightness and transparency.
            settings.MinColor = new Color((int)low, (int)low, (int)low, (int)low);
            settings.MaxColor = new Color((int)alpha, (int)alpha, (int)alpha, (int)alpha);

            // Start and end sizes are equal, so particles keep one size: 3 for flakes and 2 for
            // crystals.
            float size = 3;
            if (isCrystal)
                size = 2;

            settings.MinStartSize = size;
            settings.MaxStartSize = size;

            settings.MinEndSize = size;
            settings.MaxEndSize = size;

            settings.AddDisplacement = new Vector3(0, 0, 0);

            settings.ParticlesPerFrame = 32;
            settings.BlendState = Blend.One;
        }
    }
}
