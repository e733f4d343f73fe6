/*
 * Sets up a particle system for flamethrower jets. The constructor stores a base colour and a
 * texture-name suffix before calling Initialize. InitializeSettings then fills ParticleSettings
 * from those fields and from fixed numbers: short-lived particles that grow in size, drift mostly
 * sideways, have no gravity and are drawn with Blend.One.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace Rennovia
{
    public class FlameThrowerParticleSystem: ParticleSystem
    {
        protected Color flameColour;
        private string textureColour;
      
        public FlameThrowerParticleSystem(SceneManager graphicsManager, Vector3 parallaxScroll, Camera layerCam, int layerDepth, string layerName, Color flameColour, string texColour)
            :base(graphicsManager, parallaxScroll, layerCam, layerDepth, layerName)
        {
            this.textureColour = texColour;
            this.flameColour = flameColour;

            this.Initialize();             
        }  

        protected override void InitializeSettings(ParticleSettings settings)
        {
            // The suffix is placed inside the file name. For example, a texColour of "blue" gives
            // "fireblue.png".
            settings.TextureName = "fire" + textureColour + ".png";

            settings.MaxParticles = 2400;

            settings.Duration = TimeSpan.FromSeconds(0.5);

            settings.DurationRandomness = 1.0f;

            settings.MinHorizontalVelocity = 4.0f;
            settings.MaxHorizontalVelocity = 16.0f;

            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 10;

            settings.Gravity = new Vector3(0, 0, 0);

            float colourMax = 0.45f; float colourMin = 0.2f;
            // Scales every channel of flameColour by 0.2 for the minimum colour and by 0.45 for
            // the maximum, with the byte cast truncating. For example, R 255 gives 51 and 114, and
            // alpha is scaled the same way.
            settings.MinColor = new Color((byte)(flameColour.R * colourMin), (byte)(flameColour.G * colourMin), (byte)(flameColour.B * colourMin), (byte)(flameColour.A*colourMin));
            settings.MaxColor = new Color((byte)(flameColour.R * colourMax), (byte)(flameColour.G * colourMax), (byte)(flameColour.B * colourMax), (byte)(flameColour.A * colourMax));                                         

            settings.MinStartSize = 5.0f;
            settings.MaxStartSize = 10.0f;

            // Particles start 5 to 10 units wide and end 40 to 120 wide, so each flame grows as it
            // fades.
            settings.MinEndSize = 40.0f;
            settings.MaxEndSize = 120.0f;

            settings.AddDisplacement = Vector3.Zero;

            settings.ParticlesPerFrame = 4;

            settings.BlendState = Blend.One;
        }
    }
}
