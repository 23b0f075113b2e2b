using System;
using System.Runtime.InteropServices;

namespace HybridStoreSv
{
    /// <summary>
    /// Gives a process that was started without a console of its own (as the service is) the
    /// console of the command prompt that started it, so that its output is seen there.
    /// </summary>
    public static class Win32Console
    {
        private const int AttachParentProcess = -1;

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("kernel32.dll")]
        private static extern bool AttachConsole(int processId);

        [DllImport("kernel32.dll")]
        private static extern bool FreeConsole();

        /// <summary>
        /// Null when there is nothing to attach (not Windows, or a console is already there);
        /// otherwise disposing detaches the console again.
        /// </summary>
        public static IDisposable? TryAttachParentConsole()
        {
            if (!OperatingSystem.IsWindows() || GetConsoleWindow() != IntPtr.Zero || !AttachConsole(AttachParentProcess))
                return null;
            return new Detach();
        }

        private sealed class Detach : IDisposable
        {
            public void Dispose() => FreeConsole();
        }
    }
}
