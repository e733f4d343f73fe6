/*
 * Drives a falling-snow particle effect that uses either a crystal or a flake texture, chosen by a
 * constructor flag. Particles are a fixed size and opaque white, and they drift under a
 * sideways-and-down gravity. The automated spawn override adds a fixed number of particles per
 * call and scatters each one around the spawn base point within the AddDisplacement ranges.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;



namespace Rennovia
{
    public class SnowParticleSystem : ParticleSystem
    {
        int count;
        bool isCrystal;

        public SnowParticleSystem(SceneManager graphicsManager, Vector3 parallaxScroll, Camera layerCam, int layerDepth, string layerName, bool crystal)
            : base(graphicsManager, parallaxScroll, layerCam, layerDepth, layerName)
        {
            Pos = new Vector2(192, -64);
            // The crystal flag is stored before Initialize runs, so settings read during that call
            // see the chosen texture.
            isCrystal = crystal;
            Initialize();
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            float size = 6;
            if (isCrystal)
            {
                settings.TextureName = "snowcrystal.png";
            }
            else
            {
                settings.TextureName = "snowflake.png";
            }
            settings.MaxParticles = 2000;

            settings.Duration = TimeSpan.FromSeconds(6.5);

            settings.DurationRandomness = 5.5f;

            settings.MinHorizontalVelocity = -20;
            settings.MaxHorizontalVelocity = 20;

            settings.MinVerticalVelocity = -25;
            settings.MaxVerticalVelocity = -30;

            settings.Gravity = new Vector3(20, -60, 0);

            settings.EndVelocity = 0f;

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            byte alpha = 255;
            settings.MinColor = new Color(255, 255, 255, (int)alpha);
            settings.MaxColor = new Color(255, 255, 255, (int)alpha);

            settings.MinStartSize = size;
            settings.MaxStartSize = size;

            settings.MinEndSize = size;
            settings.MaxEndSize = size;

            settings.ParticlesPerFrame = 3;


            // These are the X and Y scatter ranges used by AddParticleAutomated; a zero vector
            // turns scattering off.
            settings.AddDisplacement = new Vector3(420, 16, 0);
        }

        protected override void AddParticleAutomated()
        {
            // The fractional part is dropped and anything below 1 is raised to 1, so 3 gives three
            // particles per call and 0.25 would still give one.
            int particlesToAdd = (int)(settings.ParticlesPerFrame);
            if (particlesToAdd < 1)
            {
                particlesToAdd = 1;
            }


            for (int i = 0; i < particlesToAdd; i++)
            {
                // With no displacement, every particle starts exactly at the spawn base point.
                if (settings.AddDisplacement == Vector3.Zero)
                {
                    AddParticle(settings.SpawnBasePoint, Settings.AutoDir);
                }
                else
                {
                    // The upper bound is itself random: with X = 420, the inner call might return
                    // 100, and the offset then falls in [-420, 100). Offsets therefore lean toward
                    // the negative side, and Y works the same way within ±16; Z is always 0.
                    Vector3 displace = new Vector3(random.Next((int)(-settings.AddDisplacement.X), random.Next((int)(settings.AddDisplacement.X))), random.Next((int)(-settings.AddDisplacement.Y), random.Next((int)(settings.AddDisplacement.Y))), 0);
                    AddParticle(settings.SpawnBasePoint + displace, Settings.AutoDir);
                }

            }


        }
    }
}
