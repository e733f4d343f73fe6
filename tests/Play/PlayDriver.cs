using Parasitus;
using Rennovia;
using Xunit;

namespace ParasitusTests
{
    /// <summary>
    /// Starts stages from the main menu the way the game's menus do and takes the game back to the menu.
    /// </summary>
    internal static class PlayDriver
    {
        /// <summary>
        /// Playable means a hero exists, time is moving, no map switch is under way and the game is
        /// not paused.
        /// </summary>
        public static bool Playable(GameHost host)
        {
            ObjectLayer layer = host.Game.GameScreen.ObjectLayer;
            return layer.Heroes.Count > 0 && layer.TimeDelta > 0 && !layer.SwitchingMap && !layer.Paused;
        }

        public static BasicHero StartStage(GameHost host, string stageName)
        {
            MenuDriver.WaitForMainMenu(host);
            host.Run(() => host.Game.GameScreen.StartStage(stageName));
            // Allows up to 600 frames for the stage to become playable.
            Assert.True(host.FramesUntil(() => Playable(host), 600));
            return host.Run(() => (BasicHero)host.Game.GameScreen.ObjectLayer.Heroes[0]);
        }

        public static void BackToMainMenu(GameHost host)
        {
            // "gotomainmenu" is passed as a stage name, and the game then returns to the menu.
            host.Run(() => GameScreen.ChangeStage("gotomainmenu", false));
            MenuDriver.WaitForMainMenu(host);
        }

        /// <summary>
        /// Holds a hero's action for a couple of frames, then lets it go for a few.
        /// </summary>
        public static void Tap(GameHost host, BasicHero hero, string action)
        {
            // The key is held for 2 frames and released for 4. The released frames keep
            // back-to-back taps from reading as one long hold.
            ActionInput key = hero.Controls.Keys(action);
            host.Run(() => key.FeedInput());
            host.Frames(2);
            host.Run(() => key.UnfeedInput());
            host.Frames(4);
        }
    }
}
