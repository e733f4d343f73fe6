using System;
using System.Collections.Generic;
using System.Reflection;
using Parasitus;
using Xunit;

namespace ParasitusTests
{
    /// <summary>
    /// Reads the menu overlays the game shows and presses menu actions through the game's scripted input.
    /// </summary>
    internal static class MenuDriver
    {
        public static Screen Overlay(Screen screen)
        {
            return (Screen)Field(screen, "overlay");
        }

        public static IList<string> Entries(Screen menu)
        {
            return (IList<string>)Field(menu, "_menuEntries");
        }

        public static Screen Top(GameHost host)
        {
            Screen screen = host.Game.GameScreen;
            // Follows the chain of overlays down to the innermost one, which is the one taking
            // input.
            while (Overlay(screen) != null)
                screen = Overlay(screen);
            return screen;
        }

        public static MainMenuScreen WaitForMainMenu(GameHost host)
        {
            // Start-up can take hundreds of frames, hence the 900-frame bound.
            Assert.True(host.FramesUntil(() => host.Game.GameScreen != null && Overlay(host.Game.GameScreen) is MainMenuScreen, 900));
            host.Frames(2);
            MainMenuScreen menu = (MainMenuScreen)Overlay(host.Game.GameScreen);
            // Cancels up to five overlays that a failed test may have left open.
            for (int i = 0; i < 5 && Overlay(menu) != null; i++)
                Press(host, "Cancel");
            return menu;
        }

        /// <summary>
        /// Holds a menu action for one update (a fixed time step may run several per frame), then lets it go for a frame.
        /// </summary>
        public static void Press(GameHost host, string action)
        {
            host.Run(() =>
            {
                var key = host.Game.GameScreen.ScreenControls.Keys(action);
                bool fixedStep = host.Game.IsFixedTimeStep;
                host.Game.IsFixedTimeStep = false;
                key.FeedInput();
                host.Game.RunOneFrame();
                key.UnfeedInput();
                host.Game.IsFixedTimeStep = fixedStep;
                // Restores the step mode and runs a frame with the key released, so the next press
                // registers as a new one.
                host.Game.RunOneFrame();
            });
        }

        /// <summary>
        /// Moves down the top menu to the entry and confirms it.
        /// </summary>
        public static void Choose(GameHost host, string entry)
        {
            Screen menu = Top(host);
            Assert.Contains(entry, Entries(menu));
            Assert.True(host.FramesUntil(() => menu.IsReady, 60));
            // Only Down is pressed. The entry is checked to exist above, but one above the current
            // selection is reached only if the menu wraps.
            while (Entries(menu)[(int)Field(menu, "_selectedEntry")] != entry)
                Press(host, "Down");
            Press(host, "Confirm");
        }

        public static object Field(object target, string name)
        {
            // GetField does not return private fields declared on a base type, so each type up the
            // chain is searched.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }
    }
}
