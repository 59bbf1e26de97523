using System;
using System.ServiceModel;
using System.Threading;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.Pcmover.ScriptApi
{
    public enum ScriptResult
    {
        Success,
        /// <summary>
        /// A poll that ended with nothing to report.
        /// </summary>
        Idle,
        Error
    }

    public class ScriptReturn
    {
        public ScriptReturn(ScriptResult result, string text)
        {
            Result = result;
            Text = text;
        }

        public ScriptResult Result { get; }

        public string Text { get; }
    }

    /// <summary>
    /// Runs script text in a script host on another machine.
    /// </summary>
    public interface IScriptChannel
    {
        ScriptReturn InvokeScript(string script);

        /// <summary>
        /// Runs the script until isDone accepts its value or the time is up (then Idle).
        /// </summary>
        ScriptReturn Poll(string script, Func<string, bool> isDone, TimeSpan timeout);
    }

    /// <summary>
    /// One interpreter in the script host of the machine that the address names, reached over
    /// WMI or through the Intel EMA server; its scripts run one at a time.
    /// </summary>
    public abstract class ScriptChannelBase : IScriptChannel
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(250);
        private readonly object _lock = new object();

        protected ScriptChannelBase(Uri uri, LlTraceSource ts)
        {
            Uri = uri;
            Ts = ts;
        }

        public Uri Uri { get; }

        protected LlTraceSource Ts { get; }

        /// <summary>
        /// Seconds that the target keeps an idle interpreter.
        /// </summary>
        protected const int InterpreterTimeout = 600;

        public static ScriptChannelBase Create(Uri uri, LlTraceSource ts)
        {
            switch (uri.Scheme)
            {
                case LlEndpoint.UriSchemeWmi: return new WmiScriptChannel(uri, ts);
                case LlEndpoint.UriSchemeEma: return new EmaScriptChannel(uri, ts);
                default: throw new ArgumentException($"{uri} is not a script connection");
            }
        }

        /// <summary>
        /// Makes the interpreter on the target.
        /// </summary>
        public abstract void Open();

        public abstract void Close();

        /// <summary>
        /// Runs the script on the target and returns its value; a script that fails there throws
        /// a CommunicationException with the target's message.
        /// </summary>
        protected abstract string RunScript(string script);

        public string DoInvokeScript(string script, bool throwOnError)
        {
            try
            {
                lock (_lock)
                {
                    return RunScript(script);
                }
            }
            catch (Exception ex) when (!throwOnError)
            {
                Ts?.TraceException(ex, $"{nameof(DoInvokeScript)} {script}");
                return null;
            }
        }

        /// <summary>
        /// Runs the script until isDone accepts its value; false when the time ran out first.
        /// </summary>
        public bool DoPoll(string script, Func<string, bool> isDone, TimeSpan timeout, bool throwOnError, out string lastValue)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                lastValue = DoInvokeScript(script, throwOnError);
                if (lastValue != null && isDone(lastValue))
                    return true;
                if (DateTime.UtcNow >= end)
                    return false;
                Thread.Sleep(PollInterval);
            }
        }

        public string InvokeScript(string script) => DoInvokeScript(script, true);

        ScriptReturn IScriptChannel.InvokeScript(string script)
        {
            try
            {
                return new ScriptReturn(ScriptResult.Success, InvokeScript(script));
            }
            catch (Exception ex)
            {
                return new ScriptReturn(ScriptResult.Error, ex.Message);
            }
        }

        ScriptReturn IScriptChannel.Poll(string script, Func<string, bool> isDone, TimeSpan timeout) =>
            DoPoll(script, isDone, timeout, false, out var lastValue)
                ? new ScriptReturn(ScriptResult.Success, lastValue)
                : new ScriptReturn(ScriptResult.Idle, lastValue);

        protected static CommunicationException ScriptFailed(string script, string message) =>
            new CommunicationException($"Script '{script}' failed: {message}");
    }
}
