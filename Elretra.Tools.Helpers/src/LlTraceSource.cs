using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace Elretra.Tools.Helpers
{
    /// <summary>
    /// Trace source that writes to a log file when the app setting named by EnabledSettingName
    /// allows it; the previous log is kept under the name that PreviousLogFileSettingName gives.
    /// </summary>
    public class LlTraceSource : TraceSource
    {
        [Flags]
        public enum ExceptionDetails
        {
            Message = 0,
            Parent = 1,
            StackTrace = 2
        }

        public LlTraceSource(string name) : base(name, SourceLevels.All)
        {
        }

        public string EnabledSettingName { get; set; } = "LoggingEnabled";

        public string PreviousLogFileSettingName { get; set; } = "PreviousLogFile";

        public string LogFile { get; private set; }

        /// <summary>
        /// Logs to a path relative to the common application-data folder.
        /// </summary>
        public void InitLoggingFromAppData(string relativeLogPath)
        {
            var root = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            InitLogging(Path.Combine(root, relativeLogPath), null);
        }

        /// <summary>
        /// Starts logging to logFile. An existing log is moved to previousLogFile, or when that is
        /// null, to the file named by the setting PreviousLogFileSettingName, if any.
        /// </summary>
        public void InitLogging(string logFile, string previousLogFile)
        {
            if (!ConfigHelper.GetBoolSetting(EnabledSettingName, true))
            {
                return;
            }

            try
            {
                logFile = logFile.Replace('\\', Path.DirectorySeparatorChar);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(logFile)));
                previousLogFile = previousLogFile ?? ConfigHelper.GetStringSetting(PreviousLogFileSettingName, null);
                if (!string.IsNullOrEmpty(previousLogFile) && File.Exists(logFile))
                {
                    previousLogFile = Path.Combine(Path.GetDirectoryName(logFile), previousLogFile);
                    File.Delete(previousLogFile);
                    File.Move(logFile, previousLogFile);
                }

                Listeners.Add(new TextWriterTraceListener(logFile) { TraceOutputOptions = TraceOptions.DateTime });
                Trace.AutoFlush = true;
                LogFile = logFile;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{Name}: cannot log to {logFile}: {ex.Message}");
            }
        }

        public bool ShouldTrace(TraceEventType eventType) => Switch.ShouldTrace(eventType);

        /// <summary>
        /// Mono's TraceSource.TraceInformation(string) writes nothing, so it is traced here.
        /// </summary>
        public new void TraceInformation(string message) => TraceEvent(TraceEventType.Information, 0, message);

        public void TraceVerbose(string message) => TraceEvent(TraceEventType.Verbose, 0, message);

        public void TraceError(string message) => TraceEvent(TraceEventType.Error, 0, message);

        public void TraceCaller(string message, [CallerMemberName] string caller = "") =>
            TraceCaller(TraceEventType.Information, message, caller);

        public void TraceCaller(TraceEventType eventType, string message, [CallerMemberName] string caller = "") =>
            TraceEvent(eventType, 0, $"{caller}: {message}");

        public void TraceException(Exception ex, [CallerMemberName] string caller = "",
            ExceptionDetails traceOption = ExceptionDetails.Message)
        {
            var text = $"{caller}: {ex.GetType().Name}: {ex.Message}";
            for (var inner = ex.InnerException; traceOption.HasFlag(ExceptionDetails.Parent) && inner != null; inner = inner.InnerException)
            {
                text += $"\n  from {inner.GetType().Name}: {inner.Message}";
            }

            if (traceOption.HasFlag(ExceptionDetails.StackTrace))
            {
                text += "\n" + ex.StackTrace;
            }

            TraceEvent(TraceEventType.Error, 0, text);
        }
    }
}
