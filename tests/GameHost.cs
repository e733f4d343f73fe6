/*
 * Runs all game work on one dedicated background thread. Tests queue closures into a blocking
 * collection, and Run waits for each one, returning its result or rethrowing its exception with
 * the original stack. The constructor points saves at a fresh temp folder before creating the game
 * on that thread, then runs one frame. Frames and FramesUntil step the game inside a single queued
 * closure, so nothing else runs between those frames. Dispose disposes the game on its thread and
 * then completes the queue, which ends the thread's loop.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Xunit;

namespace ParasitusTests
{
    /// <summary>
    /// Runs the one Parasitus game of a test run on its own thread, which owns the window and its GL context.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        public global::Parasitus.Parasitus Game { get; private set; }
        public string SaveDirectory { get; private set; }

        public GameHost()
        {
            // The GUID gives each run its own empty save folder, and the environment variable is
            // set before the game is created.
            SaveDirectory = Path.Combine(Path.GetTempPath(), "parasitus-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("PARASITUS_SAVE_DIR", SaveDirectory);

            // Runs queued actions one at a time in order, until CompleteAdding ends the
            // enumeration.
            Thread thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); });
            thread.IsBackground = true;
            thread.Start();

            Run(() => Game = new global::Parasitus.Parasitus());
            Frames(1);
        }

        public void Run(Action action)
        {
            Run<object>(() => { action(); return null; });
        }

        public T Run<T>(Func<T> function)
        {
            T result = default(T);
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { result = function(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                // Blocks the caller until the action has run on the game thread.
                done.Wait();
            }
            // Capture and Throw keep the exception's original stack trace when it is rethrown on
            // the caller's thread.
            error?.Throw();
            return result;
        }

        public void Frames(int count)
        {
            Run(() => { for (int i = 0; i < count; i++) Game.RunOneFrame(); });
        }

        /// <summary>
        /// Runs frames until the condition holds; false if it still fails after maxFrames.
        /// </summary>
        public bool FramesUntil(Func<bool> condition, int maxFrames)
        {
            return Run(() =>
            {
                for (int i = 0; i < maxFrames; i++)
                {
                    if (condition()) return true;
                    Game.RunOneFrame();
                }
                // A final check after the last frame lets that frame's effect count; with
                // maxFrames 0, the condition is only checked once.
                return condition();
            });
        }

        public void Dispose()
        {
            Run(() => Game.Dispose());
            work.CompleteAdding();
        }
    }

    /// <summary>
    /// xUnit creates one GameHost for all classes in the "Game" collection and runs their tests one
    /// after another.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameHost>
    {
    }
}
