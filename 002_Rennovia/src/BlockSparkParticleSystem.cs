/*
 * Sets up a spark effect by filling in the base particle system's settings: no random motion or
 * gravity, a random spin, a blue tint, and a large growth in size over one second. The constructor
 * only passes its layer arguments to the base class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Rennovia
{
    public class BlockSparkParticleSystem : ParticleSystem
    {
        public BlockSparkParticleSystem(SceneManager graphicsManager, Vector3 parallaxScroll, Camera layerCam,
                                     int layerDepth, string layerName)
                                        
            : base(graphicsManager, parallaxScroll, layerCam, layerDepth, layerName)
        {
        }

        /// <summary>
        /// Initializes the settings argument for this particle system.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {

            settings.TextureName = "spark.png";

            settings.MaxParticles = 100;

            settings.Duration = TimeSpan.FromSeconds(1);

            // Both velocity ranges and the gravity are zero, so these settings add no random drift
            // and no fall to a spark.
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;
            
            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 0;
            
            settings.Gravity = new Vector3(0, 0, 0);

            settings.EndVelocity = 0.75f;

            // Spin speed is drawn from -32 to 32, so a spark can turn either way.
            float rot = 32;
            settings.MinRotateSpeed = -rot;
            settings.MaxRotateSpeed = rot;

            // Red and green are zero at both ends of the range, so the tint goes from a dim blue
            // at alpha 64 to full blue at alpha 255.
            byte color = 64;
            byte color2 = 255;
            settings.MinColor = new Color(0, 0, (int)color, color);
            settings.MaxColor = new Color(0, 0, (int)color2, color2);
            
            settings.MinStartSize = 0.1f;
            settings.MaxStartSize = 0.25f;

            // Start and end sizes are both given, so a spark goes from 0.1–0.25 to a fixed 24.
            settings.MinEndSize = 24.0f;
            settings.MaxEndSize = 24.0f;

            settings.AddDisplacement = Vector3.Zero;

            settings.ParticlesPerFrame = 0.25f;

            settings.BlendState = Blend.One;
        }
    }
}
