// Stand-in for the outside library's stop-watch logging (Pam.PamStopWatch / Nornenia.NorneniaStopWatch):
// the callers import the namespace and name the class inside it, so both share the name.
using System.Diagnostics;
using Serilog;

namespace Pam.PamStopWatch
{
    /// <summary>The logger that stop-watches write their timings to.</summary>
    public class SwLog
    {
        public SwLog(ILogger logger)
        {
            Logger = logger;
        }

        public ILogger Logger { get; }
    }

    /// <summary>Times the operation from construction to Dispose and then logs its name, values and
    /// elapsed milliseconds at debug level. A null SwLog logs nothing.</summary>
    public sealed class PamStopWatch : System.IDisposable
    {
        private readonly Stopwatch watch = Stopwatch.StartNew();
        private readonly SwLog swLog;
        private readonly string name;
        private readonly object[] values;

        public PamStopWatch(SwLog swLog, string name, params object[] values)
        {
            this.swLog = swLog;
            this.name = name;
            this.values = values;
        }

        public void Dispose()
        {
            if (!watch.IsRunning) return;
            watch.Stop();
            swLog?.Logger?.Debug("{Operation} ({Values}) took {ElapsedMs} ms", name, string.Join(", ", values ?? new object[0]), watch.ElapsedMilliseconds);
        }
    }
}
