using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Parasitus;
using Rennovia;

namespace ParasitusTests
{
    /// <summary>
    /// Runs the game's own Update in fixed steps of game time, faster than the wall clock. Each step also draws the layers
    /// laid over the scene (tutorial text, combo dialog, HUD), whose timers run in Draw; the whole frame is drawn now and then.
    /// </summary>
    internal static class SceneSteps
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        /// <summary>
        /// Game.Update and Game.Draw are not public, so they are called by reflection.
        /// </summary>
        private static readonly MethodInfo update = typeof(Game).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo draw = typeof(Game).GetMethod("Draw", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo drawOverlays = typeof(SceneManager).GetMethod("DrawNonPostProcessableScene", Members);
        /// <summary>
        /// Both counters are static and only grow, so game time keeps moving forward across calls
        /// and across tests.
        /// </summary>
        private static TimeSpan total;
        private static int count;

        /// <summary>
        /// Steps until the condition holds; false if it still fails after maxSteps.
        /// </summary>
        public static bool Until(GameHost host, Func<bool> condition, int maxSteps, double stepMilliseconds = 1000.0 / 60)
        {
            return host.Run(() =>
            {
                // The condition is checked before every step and once more after the last. A
                // maxSteps of 0 only checks it.
                for (int i = 0; i < maxSteps; i++)
                {
                    if (condition())
                        return true;
                    // The default step of 1000 / 60, about 16.67 ms, is one frame at 60 frames per
                    // second.
                    TimeSpan elapsed = TimeSpan.FromMilliseconds(stepMilliseconds);
                    total += elapsed;
                    GameTime time = new GameTime(total, elapsed);
                    update.Invoke(host.Game, new object[] { time });
                    // A full Draw runs every 120th step, which is 2 seconds of game time at the
                    // default step. Other steps draw only the overlays, whose timers run in Draw.
                    if (++count % 120 == 0)
                        draw.Invoke(host.Game, new object[] { time });
                    else
                        drawOverlays.Invoke(host.Game.GameScreen.SceneManager, null);
                }
                return condition();
            });
        }

        public static void Run(GameHost host, int steps)
        {
            // The condition is never true, so exactly the given number of steps run.
            Until(host, () => false, steps);
        }

        /// <summary>
        /// Holds or lets go of a key on the keyboard the game reads.
        /// </summary>
        public static void Key(Keys key, bool down)
        {
            // This is the keyboard class's non-public static list of held keys.
            List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // Removing first keeps a key in the list at most once, however often it is pressed.
            keys.Remove(key);
            if (down)
                keys.Add(key);
        }

        public static T Field<T>(object target, string name)
        {
            // GetField does not return private fields declared on a base class, so each base type
            // is searched in turn.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Members);
                if (field != null)
                    return (T)field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public static string Caption(GameHost host)
        {
            return Field<string>(host.Game.GameScreen.SceneManager, "captionText") ?? "";
        }

        public static void BackToMainMenu(GameHost host)
        {
            host.Run(() => GameScreen.ChangeStage("gotomainmenu", false));
            MenuDriver.WaitForMainMenu(host);
        }
    }
}
