/*
 * Base for the monitor managers, driving each one through the same connect, refresh and close
 * cycle. Update does work only when EndpointChanged is set. It then compares the current endpoint
 * with the URI of the last successful connection, refreshes a live connection, replaces one whose
 * URI moved and connects when none exists. Subclasses supply the connection, status and
 * initialization steps.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using Prism.Events;

namespace TransferManager.PcmMonitors.Computers
{

    internal abstract class ServiceMonitorManager: IDisposable
    {
        protected PcmMonitor _mon;
        /// <summary>
        /// URI of the endpoint the current connection was made to; null once closed.
        /// </summary>
        private Uri _monitorUri = null;
        public bool EndpointChanged { get; set; } = true;

        protected abstract string MonitorName
        {
            get;
        }

        protected EventAggregator PcmServiceEventAggregator => _mon.PcmServiceEventAggregator;
        protected LlTraceSource Ts => _mon.Ts;

        protected abstract EndpointAddress MonitorEndpoint
        {
            get;
        }

        public ServiceMonitorManager(PcmMonitor mon)
        {
            _mon = mon;
        }

        protected void TraceInformation(string message) => _mon.TraceInformation(message, MonitorName);

        protected void TraceVerbose(string message) => _mon.TraceVerbose(message, MonitorName);

        protected void TraceError(string message) => _mon.TraceError(message, MonitorName);

        protected abstract void RefreshStatus();

        protected abstract void CloseConnection();

        protected abstract bool HasConnection
        {
            get;
        }

        protected abstract Task<bool> Connect();

        public virtual async Task Update()
        {
            // The flag is cleared before any work, so a failed attempt is not retried until
            // something sets it again.
            if (!EndpointChanged)
            {
                return;
            }
            EndpointChanged = false;
            EndpointAddress endpoint = MonitorEndpoint;
            if (endpoint != null)
            {
                try
                {
                    if (HasConnection)
                    {
                        // Example: connected to A while the endpoint is now B: the URIs differ,
                        // Close runs, HasConnection turns false, and the block below connects to B
                        // and records B.
                        if (_monitorUri == endpoint.Uri)
                        {
                            try
                            {
                                RefreshStatus();
                            }
                            catch (Exception ex)
                            {
                                _mon.TraceException(ex, "Refreshing " + MonitorName);
                                Close();
                            }
                        }
                        else
                        {
                            TraceInformation("New URI. Close the old one.");
                            Close();
                        }
                    }

                    // Checked again because a refresh failure or URI change above may have just
                    // closed the connection, letting the same call reconnect.
                    if (!HasConnection)
                    {
                        if (await Connect())
                        {
                            TraceVerbose("Connection established");
                            _monitorUri = endpoint.Uri;
                            InitializeProperties();
                            if (!KeepConnectionOpen)
                            {
                                Close();
                            }
                        }
                        else
                        {
                            TraceError("Could not make Connection");
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Any failure while connecting or initializing closes the connection and
                    // resets the reported state.
                    _mon.TraceException(ex, MonitorName);
                    Close();
                    SetMonitorState();
                }
            }
            else
            {
                if (HasConnection)
                {
                    TraceInformation("Closing monitor connection");
                }
                Close();
            }
        }

        protected abstract void InitializeProperties();

        protected abstract void SetMonitorState();

        protected abstract bool KeepConnectionOpen
        {
            get;
        }

        /// <summary>
        /// Does nothing without a connection; CloseConnection is wrapped in CodeHelper.trycatch,
        /// and the stored URI is cleared so the next connection counts as new.
        /// </summary>
        public void Close()
        {
            if (HasConnection)
            {
                CodeHelper.trycatch(() =>
                {
                    CloseConnection();
                });
                _monitorUri = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
