using System;
using System.Windows.Forms;

namespace HybridStoreTester
{
    static class Program
    {
        /// <summary>
        /// The tester reads its switches (/Url, /Tenant, /Config, DEBUG, ...) itself through
        /// Environment.GetCommandLineArgs, so Main takes no arguments.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new TestMainForm());
        }
    }
}
