/*
 * Particle settings for a smoke plume. Up to 100 particles of smoke.png live five seconds, start
 * at size 5 to 10 and grow to 50 to 200. Colours fall between black and grey (100, 100, 100), and
 * particles are emitted at a quarter per frame under a sideways-tilted gravity.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    public class SmokePlumeParticleSystem : ParticleSystem
    {
        int count;

        public SmokePlumeParticleSystem(SceneManager graphicsManager, Vector3 parallaxScroll,
            Camera layerCam, int layerDepth, string layerName)
            : base(graphicsManager, parallaxScroll, layerCam, layerDepth, layerName) { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "smoke.png";

            settings.MaxParticles = 100;

            settings.Duration = TimeSpan.FromSeconds(5);

            // Horizontal start speed ranges from 0 to 15 and vertical from 10 to 20.
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 15;

            settings.MinVerticalVelocity = 10;
            settings.MaxVerticalVelocity = 20;

            /// Create a wind effect by tilting the gravity vector sideways.
            settings.Gravity = new Vector3(-20, -1, 0);

            settings.EndVelocity = 0.75f;

            settings.MinRotateSpeed = 0.0f;
            settings.MaxRotateSpeed = 0.0f;

            // Both colour bounds are fully opaque, so only the grey level varies.
            settings.MinColor = new Color(0, 0, 0, 255);
            settings.MaxColor = new Color(100, 100, 100, 255);

            settings.MinStartSize = 5;
            settings.MaxStartSize = 10;

            settings.MinEndSize = 50;
            settings.MaxEndSize = 200;

            settings.ParticlesPerFrame = 0.25f;

            settings.AddDisplacement = new Vector3(16, 0, 0);
        }
    }
}
