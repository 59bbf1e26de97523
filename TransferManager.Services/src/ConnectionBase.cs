/*
 * Holds one proxy that derived constructors create and open, leaving the protected _proxy null
 * when that fails. IsOpen only reports whether a proxy is held, not its channel state. Close
 * releases the proxy, records any error in LastException and clears the field, so Dispose and
 * repeated calls do nothing further.
 */
using System;
using System.ServiceModel;
using Elretra.Tools.Helpers;

namespace TransferManager.Services
{
    public class ConnectionBase<ProxyType> where ProxyType : class, ICommunicationObject
    {
        public bool IsOpen => _proxy != null;

        /// <summary>
        /// Returns the last exception thrown if there is an error while opening or closing the connection.
        /// </summary>
        public Exception LastException { get; protected set; }

        /// <summary>
        /// Set by derived constructors; null means never opened, failed to open, or already closed.
        /// </summary>
        protected ProxyType _proxy;

        protected LlTraceSource Ts { get; }
        public ConnectionBase(LlTraceSource ts)
        {
            Ts = ts;
        }

        public void Close()
        {
            var proxy = _proxy;
            if (proxy != null)
            {
                try
                {
                    // Close on a faulted communication object throws, so a faulted channel is torn
                    // down with Abort instead.
                    if (proxy.State == CommunicationState.Faulted)
                    {
                        proxy.Abort();
                    }
                    else
                    {
                        proxy.Close();
                    }
                }
                catch (Exception e)
                {
                    Ts?.TraceException(e, "Close");
                    LastException = e;
                }
                finally
                {
                    _proxy = null;
                }
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
