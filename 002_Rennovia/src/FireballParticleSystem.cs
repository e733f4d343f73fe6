/*
 * Configures a fire particle effect whose texture is chosen by a colour name. Particles live about
 * a second, spread 0 to 15 sideways and -10 to 10 vertically, are pulled along negative Y, swell
 * from 5–10 to 10–30 units and keep alpha between 80 and 200.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Rennovia
{
    public class FireballParticleSystem : ParticleSystem
    {
        private string flameColour;

        public FireballParticleSystem(SceneManager graphicsManager, Vector3 parallaxScroll, Camera layerCam, int layerDepth, string layerName, string flameColour)
            : base(graphicsManager, parallaxScroll, layerCam, layerDepth, layerName)
        {
            // Stored before Initialize, so the colour is already set when the settings build the
            // texture name; for example "Blue" gives "fireBlue.png".
            this.flameColour = flameColour;
            Initialize();
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "fire" + flameColour + ".png";

            // At 4 particles a frame, the 2400 cap would take 600 frames of particles that have
            // not yet expired to reach.
            settings.MaxParticles = 2400;

            settings.Duration = TimeSpan.FromSeconds(1);
            settings.DurationRandomness = 1;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 15;

            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 10;

            settings.Gravity = new Vector3(0, -15, 0);

            settings.MinColor = new Color(255, 255, 255, 80);
            settings.MaxColor = new Color(255, 255, 255, 200);

            settings.MinStartSize = 5;
            settings.MaxStartSize = 10;

            settings.MinEndSize = 10;
            settings.MaxEndSize = 30;

            settings.ParticlesPerFrame = 4;

            settings.BlendState = Blend.One;
        }
    }
}
