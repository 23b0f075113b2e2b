using System;

namespace HybridStoreSv
{
    /// <summary>
    /// Writes a line to the console in the given colour.
    /// </summary>
    public static class ColorConsole
    {
        public static void WriteLine(ConsoleColor color, string format, params object[] args)
        {
            var previous = Console.ForegroundColor;
            Console.ForegroundColor = color;
            try
            {
                Console.WriteLine(format, args);
            }
            finally
            {
                Console.ForegroundColor = previous;
            }
        }
    }
}
