/*
 * Checks render-chain, input and render-target behaviour against the live game through host.Run.
 * The motion blur test turns blur off again in finally, so the shared render chain ends with the
 * pass count it started with.
 */
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Rennovia;
using Xunit;

namespace ParasitusTests
{
    [Collection("Game")]
    public class SceneRuleTests
    {
        private readonly GameHost host;

        public SceneRuleTests(GameHost host)
        {
            this.host = host;
        }

        private SceneManager Scene { get { return host.Game.GameScreen.SceneManager; } }

        [Fact]
        public void MotionBlurAddsItsPassToTheChainAndTakesItAway()
        {
            host.Run(() =>
            {
                SceneManager.RenderChain chain = Scene.RenderingChain;
                // The pass count is taken first, and the blur pass is expected at that index, the
                // slot just past the old passes.
                int passes = chain.NumPasses;
                Scene.MotionBlur.Enabled = true;
                try
                {
                    Assert.True(chain.ContainsPass("MotionBlur.fx", ""));
                    Scene.MotionBlur.Update();
                    // After one MotionBlur.Update, the pass's motionBlurFactor parameter must read
                    // 0.5.
                    Assert.Equal(0.5f, chain.Passes[passes].Parameters["motionBlurFactor"].GetValueSingle());
                }
                finally
                {
                    // This runs even when an assert throws, so the shared chain never keeps the
                    // blur pass.
                    Scene.MotionBlur.Enabled = false;
                }
                Assert.False(chain.ContainsPass("MotionBlur.fx", ""));
                Assert.Equal(passes, chain.NumPasses);
            });
        }

        /// <summary>
        /// With waitForLayer off, a fed press shows even on disabled controls. With waitForLayer on
        /// and the layer's CheckInput false, the press must wait, so it does not show.
        /// </summary>
        [Theory]
        [InlineData(false, false, true)]
        [InlineData(true, true, false)]
        public void FedInputPressesALockedControlButWaitsForTheLayersInputTick(bool enabled, bool waitForLayer, bool pressed)
        {
            host.Run(() =>
            {
                ObjectLayer layer = host.Game.GameScreen.ObjectLayer;
                GameControls controls = new GameControls(PlayerDevice.GamePad1, layer);
                controls.AddInput("Jump", Keys.F24, GamePadKeys.A);
                controls.UseCheckInput = waitForLayer;
                controls.Enable = enabled;
                // CheckInput is forced false, so the waiting case has no input tick to release the
                // press.
                layer.CheckInput = false;
                controls.Keys("Jump").FeedInput();
                Assert.Equal(pressed, controls["Jump"]);
            });
        }

        [Fact]
        public void EitherStickPushedUpPressesItsMaxKeyAndNotItsMinKey()
        {
            host.Run(() =>
            {
                // Overwrites the private static padState1 with both sticks at Vector2.UnitY, so
                // the checks below see each stick pushed fully up.
                typeof(InputHelper).GetField("padState1", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null,
                    new GamePadState(new GamePadThumbSticks(Vector2.UnitY, Vector2.UnitY), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad()));
                Assert.True(InputHelper.GetPressedFromState(GamePadKeys.ThumbstickLeftYMax, PlayerIndex.One, 0));
                Assert.False(InputHelper.GetPressedFromState(GamePadKeys.ThumbstickLeftYMin, PlayerIndex.One, 0));
                Assert.True(InputHelper.GetPressedFromState(GamePadKeys.ThumbstickRightYMax, PlayerIndex.One, 0));
                Assert.False(InputHelper.GetPressedFromState(GamePadKeys.ThumbstickRightYMin, PlayerIndex.One, 0));
            });
        }

        [Fact]
        public void RenderTargetQuadsSpanTheirShareOfTheTarget()
        {
            host.Run(() =>
            {
                TesselatedQuad quads = new TesselatedQuad(Scene, 640, 480, 3);
                // For a 640 by 480 target, the quad at index 3 must span the lower-right cell,
                // from (320, 240) to (640, 480).
                Assert.Equal(new BoundingBox(new Vector3(320, 240, 0), new Vector3(640, 480, 0)), quads.Quads[3].Bounds);
            });
        }
    }
}
