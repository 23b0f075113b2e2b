using System;
using Pam.PamStopWatch;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace HybridStore.Server
{
    /// <summary>
    /// Loggers of the server classes (named by source context, tenant and job) with their
    /// stop-watch log, and the format-style calls the server files make on Serilog's logger.
    /// </summary>
    public static class LogHelper
    {
        public static (ILogger, SwLog) CreateLogger(string sourceContext) => CreateLogger(sourceContext, null, null);

        public static (ILogger, SwLog) CreateLogger(string sourceContext, string instanceName) => CreateLogger(sourceContext, instanceName, null);

        public static (ILogger, SwLog) CreateLogger(string sourceContext, string instanceName, string subName)
        {
            var log = Log.ForContext(Constants.SourceContextPropertyName, sourceContext);
            if (instanceName != null) log = log.ForContext("InstanceName", instanceName);
            if (subName != null) log = log.ForContext("SubName", subName);
            return (log, new SwLog(log.ForContext(Constants.SourceContextPropertyName, sourceContext + ".StopWatch")));
        }

        /// <summary>
        /// The message is built only when debug logging is on.
        /// </summary>
        public static void DebugLog(this ILogger log, Func<string> message)
        {
            if (log.IsEnabled(LogEventLevel.Debug)) log.Debug("{Message:l}", message());
        }

        public static void Info(this ILogger log, string message) => log.Information("{Message:l}", message);

        public static void Warn(this ILogger log, string message) => log.Warning("{Message:l}", message);

        public static void InfoFormat(this ILogger log, string format, params object[] args) => log.Information("{Message:l}", string.Format(format, args));

        public static void WarnFormat(this ILogger log, string format, params object[] args) => log.Warning("{Message:l}", string.Format(format, args));

        public static void ErrorFormat(this ILogger log, string format, params object[] args) => log.Error("{Message:l}", string.Format(format, args));
    }
}
