/*
 * Configures a snow particle system whose texture and particle size depend on a crystal flag
 * passed to the constructor.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    public class VacuumSnowParticleSystem : ParticleSystem
    {
        protected bool isCrystal;

        public VacuumSnowParticleSystem(SceneManager graphicsManager, Vector3 parallaxScroll, Camera layerCam
            , int layerDepth, string layerName, bool crystal)
            : base(graphicsManager, parallaxScroll, layerCam, layerDepth, layerName)
        {
            // Stored before base.Initialize is called; InitializeSettings reads this flag.
            this.isCrystal = crystal;
            base.Initialize();
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            if (this.isCrystal)
            {
                settings.TextureName = "snowcrystal.png"; 
            }
            else
            {
                settings.TextureName = "snowflake.png"; 
            }
            // Up to 2400 particles live about half a second with full duration randomness. They
            // move horizontally at 0 to 40 and vertically at -80 to 80, under a gravity of 10
            // along +Y.
            settings.MaxParticles = 2400;
            settings.Duration = TimeSpan.FromSeconds(.5f);
            settings.DurationRandomness = 1;
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 40f;
            settings.MinVerticalVelocity = -80f;
            settings.MaxVerticalVelocity = 80f;
            settings.Gravity = new Vector3(0f, 10f, 0);

            byte white = 255;
            byte lightGrey = 60;

            // Each particle's color and alpha channels fall between 60 and 255.
            settings.MinColor = new Color(lightGrey, lightGrey, lightGrey, lightGrey);
            settings.MaxColor = new Color(white, white, white, white);

            // Start and end sizes are equal, so particles keep a constant size: 3 for snowflakes
            // and 2 for crystals.
            float snowSize = 3f;
            if (this.isCrystal)
            {
                snowSize = 2f;
            }
            settings.MinStartSize = snowSize;
            settings.MaxStartSize = snowSize;

            settings.MinEndSize = snowSize;
            settings.MaxEndSize = snowSize;

            settings.AddDisplacement = new Vector3(0, 32f, 0);

            settings.ParticlesPerFrame = 32f;
            settings.BlendState = Blend.One;
        }
    }

}
