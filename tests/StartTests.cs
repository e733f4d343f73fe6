using Xunit;

namespace ParasitusTests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameHost host;

        public StartTests(GameHost host)
        {
            this.host = host;
        }

        [Fact]
        public void SplashHandsOverToTheGameScreen()
        {
            Assert.True(host.FramesUntil(() => host.Game.GameScreen != null && host.Game.GameScreen.IsReady, 600));
        }
    }
}
