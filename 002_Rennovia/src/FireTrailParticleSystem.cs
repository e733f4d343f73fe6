/*
 * Configures a particle system for a fire trail by filling its settings. Particles live about 2
 * seconds with 0.75 randomness and are emitted 4 per frame, up to 2400 at once. They are white,
 * with alpha between 80 and 200, and grow from a size of 5–10 to 10–20. Blend.One selects additive
 * blending, so overlapping particles brighten each other.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Rennovia
{
    public class FireTrailParticleSystem : ParticleSystem
    {
        public FireTrailParticleSystem(SceneManager graphicsManager, Vector3 parallaxScroll, Camera layerCam, int layerDepth, string layerName)
            : base(graphicsManager, parallaxScroll, layerCam, layerDepth, layerName)
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "fire.png";

            settings.MaxParticles = 2400;

            settings.Duration = TimeSpan.FromSeconds(2.0f);
            settings.DurationRandomness = 0.75f;

            settings.MinHorizontalVelocity = 0.0f;
            settings.MaxHorizontalVelocity = 10.0f;

            // The vertical range is symmetric, so particles spread both up and down around the
            // emitter.
            settings.MinVerticalVelocity = -6.0f;
            settings.MaxVerticalVelocity = 6.0f;

            byte c = 255;
            settings.MinColor = new Color((int)c, c, c, 80);
            settings.MaxColor = new Color((int)c, c, c, 200);

            settings.MinStartSize = 5;
            settings.MaxStartSize = 10;
            settings.MinEndSize = 10;
            settings.MaxEndSize = 20;

            settings.AddDisplacement = new Vector3(32, 0, 0);

            settings.ParticlesPerFrame = 4.0f;

            settings.BlendState = Blend.One;
        }
    }
}
