/*
 * Checks a smoke effect loaded from XML. One particle is expected per update, particles should
 * follow a curve set by the effect's gravity, and they should be gone after the effect's duration.
 * DrawnParticles exists only to expose the particle count and the vertex positions that Draw
 * writes. The whole test runs in one host.Run. EngineClock.Step sets an exact frame time before
 * each Update, so the maths does not depend on real frame timing.
 */
using Microsoft.Xna.Framework;
using Rennovia;
using Xunit;

namespace ParasitusTests
{
    [Collection("Game")]
    public class ParticleTests
    {
        private readonly GameHost host;

        public ParticleTests(GameHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Reads back where Draw put each particle.
        /// </summary>
        private class DrawnParticles : CustomParticleSystem
        {
            public DrawnParticles(ObjectLayer layer)
                : base(layer.SceneManager, Vector3.Zero, layer.LayerCamera, 2, "TestSmoke")
            {
            }

            public int Count { get { return count; } }

            public Vector3 Centre(int i)
            {
                // Particle i owns vertices i*6 to i*6+5. The centre is the midpoint of its first
                // and third vertices, taken as opposite corners; for example, (0,0,0) and (4,2,0)
                // give (2,1,0).
                return (verts[i * 6].Position + verts[i * 6 + 2].Position) / 2;
            }
        }

        [Fact]
        public void EffectFromXmlEmitsParticlesThatFallUnderItsGravityAndDieAfterItsDuration()
        {
            host.Run(() =>
            {
                DrawnParticles smoke = new DrawnParticles(host.Game.GameScreen.ObjectLayer);
                smoke.Import(RennoviaGlobal.GetRootNode(StringHelper.Home + "Effects\\\\smokeplume.xml"));
                Vector3 gravity = smoke.Settings.Gravity;
                // With h a quarter of the duration, three steps total 3h, so the first particle is
                // still alive when its path is sampled.
                double duration = smoke.Settings.Duration.TotalSeconds, h = duration / 4;
                Assert.NotEqual(0, gravity.Y);

                Vector3[] path = new Vector3[3];
                for (int i = 0; i < 3; i++)
                {
                    EngineClock.Step(h);
                    smoke.Update();
                    smoke.Draw();
                    Assert.Equal(i + 1, smoke.Count);
                    path[i] = smoke.Centre(0);
                }

                // position = start + velocity * t + gravity * t * t / duration, so equal steps of h
                // give a second difference of 2 * gravity * h * h / duration whatever the random velocity
                Vector3 bend = path[2] - 2 * path[1] + path[0];
                // For example, gravity.Y 10, duration 2 s and h 0.5 s give 10 * 2 * 0.25 / 2 =
                // 2.5.
                Vector3 expected = gravity * (float)(2 * h * h / duration);
                Assert.Equal(expected.X, bend.X, 3);
                Assert.Equal(expected.Y, bend.Y, 3);
                // Rules out a particle that never moved, which would trivially pass only if
                // gravity were zero.
                Assert.NotEqual(path[0], path[1]);

                // After 4.5h in all, the first particle has outlived the 4h duration, yet the
                // count is expected to stay at 3.
                EngineClock.Step(h * 1.5);
                smoke.Update();
                Assert.Equal(3, smoke.Count);

                // With adding off, a full-duration step leaves nothing to replace the particles
                // that expire.
                smoke.AutoAdding = false;
                EngineClock.Step(duration);
                smoke.Update();
                Assert.Equal(0, smoke.Count);
            });
        }
    }
}
