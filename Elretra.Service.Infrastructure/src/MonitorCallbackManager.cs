using System;
using System.Collections.Generic;
using System.Linq;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;

namespace Elretra.Service.Infrastructure
{
    /// <summary>
    /// The monitor callbacks of a service's sessions, one per session, each with the state its
    /// session asked for. Calls go to the sessions that enabled them; a session whose callback
    /// fails is dropped.
    /// </summary>
    public class MonitorCallbackManager<T> where T : class
    {
        public class MonitorCallback
        {
            public string SessionId { get; set; }
            public T Callback { get; set; }
            public CallbackState State { get; set; }
        }

        protected LlTraceSource Ts { get; }

        public List<MonitorCallback> MonitorCallbacks { get; } = new List<MonitorCallback>();

        public MonitorCallbackManager(LlTraceSource ts)
        {
            Ts = ts;
        }

        /// <summary>
        /// Sets what the session wants; None forgets the session.
        /// </summary>
        public void Configure(CallbackState state, string sessionId, T callback)
        {
            lock (MonitorCallbacks)
            {
                MonitorCallbacks.RemoveAll(m => m.SessionId == sessionId);
                if (state != CallbackState.None)
                {
                    MonitorCallbacks.Add(new MonitorCallback { SessionId = sessionId, Callback = callback, State = state });
                }
            }
        }

        /// <summary>
        /// Calls every enabled callback. Progress is only a passing state, so a callback that
        /// fails to take it is kept; any other failure drops it.
        /// </summary>
        public void Call(Action<T> action, bool isProgress)
        {
            List<MonitorCallback> enabled;
            lock (MonitorCallbacks)
            {
                enabled = MonitorCallbacks.Where(m => m.State == CallbackState.Enable).ToList();
            }

            foreach (var monitor in enabled)
            {
                try
                {
                    action(monitor.Callback);
                }
                catch (Exception ex)
                {
                    Ts?.TraceException(ex, $"{nameof(Call)} {monitor.SessionId}");
                    if (!isProgress)
                    {
                        lock (MonitorCallbacks)
                        {
                            MonitorCallbacks.Remove(monitor);
                        }
                    }
                }
            }
        }
    }
}
