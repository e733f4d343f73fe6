using System.Collections.Generic;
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

        [Theory]
        [InlineData("Shaders\\standard.fx", "WorldViewProjection")]
        [InlineData("Shaders\\PostProcess\\MotionBlur", "motionBlurFactor")]
        public void EverySpellingOfAShaderNameLoadsItsEffect(string name, string parameter)
        {
            host.Run(() => Assert.NotNull(new Shader(name, Scene).Parameters[parameter]));
        }

        [Fact]
        public void MotionBlurAddsItsPassToTheChainAndTakesItAway()
        {
            host.Run(() =>
            {
                SceneManager.RenderChain chain = Scene.RenderingChain;
                int passes = chain.NumPasses;
                Scene.MotionBlur.Enabled = true;
                try
                {
                    Assert.True(chain.ContainsPass("MotionBlur.fx", ""));
                    Scene.MotionBlur.Update();
                    Assert.Equal(0.5f, chain.Passes[passes].Parameters["motionBlurFactor"].GetValueSingle());
                }
                finally
                {
                    Scene.MotionBlur.Enabled = false;
                }
                Assert.False(chain.ContainsPass("MotionBlur.fx", ""));
                Assert.Equal(passes, chain.NumPasses);
            });
        }

        [Fact]
        public void LayersSortByDepthFromTheLowestEvenAtTheExtremes()
        {
            host.Run(() =>
            {
                List<Layer> layers = new List<Layer>();
                foreach (int depth in new[] { int.MaxValue, 1, int.MinValue, 0, -int.MaxValue })
                    layers.Add(new TileLayer(Scene, Vector3.Zero, host.Game.GameScreen.ObjectLayer.LayerCamera, depth, "Depth" + depth));
                layers.Sort(Layer.LayerSort);
                Assert.Equal(new[] { int.MinValue, -int.MaxValue, 0, 1, int.MaxValue }, layers.ConvertAll(l => l.Depth));
            });
        }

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
                layer.CheckInput = false;
                controls.Keys("Jump").FeedInput();
                Assert.Equal(pressed, controls["Jump"]);
            });
        }
    }
}
