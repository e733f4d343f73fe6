/*
 * Configures a particle system for fire by filling the base ParticleSystem's settings in the
 * InitializeSettings override; the constructor only passes its arguments on.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Rennovia
{
    public class FireParticleSystem : ParticleSystem
    {
        public FireParticleSystem(SceneManager graphicsManager, Vector3 parallaxScroll, Camera layerCam, int layerDepth, string layerName)
            : base(graphicsManager, parallaxScroll, layerCam, layerDepth, layerName)
        {
        }


        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "fire.png";

            // Up to 2400 live particles, with 4 emitted per frame; each lives about 2 seconds, and
            // DurationRandomness 1 varies that length.
            settings.MaxParticles = 2400;

            settings.Duration = TimeSpan.FromSeconds(2);

            settings.DurationRandomness = 1;




            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 15;

            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 10;


            // A constant pull of 30 on the Y axis acts on every particle, on top of the random
            // start velocities above.
            settings.Gravity = new Vector3(0, 30, 0);


            byte randValue = 255;
            // Casting the first argument to int selects Color's int overload, so the alphas 80 and
            // 200 are on the 0–255 scale; the colour itself is always white.
            settings.MinColor = new Color((int)randValue, randValue, randValue, 80);
            settings.MaxColor = new Color((int)randValue, randValue, randValue, 200);

            settings.MinStartSize = 5;
            settings.MaxStartSize = 10;

            // Particles grow from a start size of 5–10 to an end size of 10–40 over their
            // lifetime.
            settings.MinEndSize = 10;
            settings.MaxEndSize = 40;


            settings.AddDisplacement = new Vector3(32, 0, 0);


            settings.ParticlesPerFrame = 4;

            settings.BlendState = Blend.One;
        }
    }
}
