/*
 * Starts the game on a single-threaded apartment thread, runs its loop, and disposes the game when
 * the loop ends.
 */
using System;

namespace Fractal
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            using (var game = new Game())
                game.Run();
        }
    }
}
