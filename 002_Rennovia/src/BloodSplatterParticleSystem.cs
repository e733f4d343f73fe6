/*
 * Sets up a blood-splatter particle effect by overriding the ParticleSystem settings hook. The
 * particles use a fixed texture, live one and a half seconds, move at 8–16 units on each axis, and
 * are pulled by a diagonal gravity. They fade from opaque light grey to transparent dark grey and
 * spawn very small with much larger end sizes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Rennovia
{
    public class BloodSplatterParticleSystem : ParticleSystem
    {
        public BloodSplatterParticleSystem(SceneManager graphicsManager, Vector3 parallaxScroll, Camera layerCam, int layerDepth, string layerName)
            : base(graphicsManager, parallaxScroll, layerCam, layerDepth, layerName)
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            int twoOrThreeOrFour = random.Next(2, 8);
            twoOrThreeOrFour = 2;
            // The number is fixed at 2 on the line above, so the texture name built here is always
            // "blood2.png".
            settings.TextureName = "blood" + twoOrThreeOrFour + ".png";
            settings.MaxParticles = 500;

            settings.Duration = TimeSpan.FromSeconds(1.5);

            settings.MinHorizontalVelocity = 8;
            settings.MaxHorizontalVelocity = 16;

            settings.MinVerticalVelocity = 8;
            settings.MaxVerticalVelocity = 16;

            settings.Gravity = new Vector3(-10, 10, 0);

            settings.EndVelocity = .5f;

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            byte brightness1 = 160;
            byte brightness2 = 32;
            // Start color is opaque grey (160) and end color is fully transparent dark grey (32),
            // so particles darken as they fade out.
            settings.MinColor = new Color((int)brightness1, brightness1, brightness1, 255);
            settings.MaxColor = new Color((int)brightness2, brightness2, brightness2, 0);

            settings.MinStartSize = .10f;
            settings.MaxStartSize = .25f;

            // End sizes (50–200) are hundreds of times the start sizes (0.10–0.25).
            settings.MinEndSize = 50;
            settings.MaxEndSize = 200;


            settings.AddDisplacement = new Vector3();


            settings.ParticlesPerFrame = .25f;
        }
    }
}
