/*
 * Runs the game; with a debugger attached, exceptions propagate so the debugger stops on them,
 * otherwise any exception escaping the game is caught and passed to an ExceptionGame that runs in
 * its place.
 */
using System;
using System.Diagnostics;

namespace Parasitus
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (Debugger.IsAttached)
            {
                using (Parasitus game = new Parasitus())
                {
                    game.Run();
                }
            }
            else
            {
                try
                {
                    using (Parasitus game = new Parasitus())
                    {
                        game.Run();
                    }
                }
                catch (Exception exception)
                {
                    using (ExceptionGame exceptionGame = new ExceptionGame(exception))
                    {
                        exceptionGame.Run();
                    }
                }
            }
        }
    }
}
