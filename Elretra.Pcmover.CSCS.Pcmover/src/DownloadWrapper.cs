/*
 * Connects scripts to the local download service over a named pipe. StartConnection returns at
 * once and connects on a worker task. It reports the result by running the given script function
 * with a bool and a message. If a proxy already exists, it is kept when a version query succeeds;
 * otherwise it is aborted and replaced. The replacement is a duplex DownloadControlClient whose
 * lazily built callback object relays service notifications to the names in MonitorCallbacks and
 * ControlCallbacks. A single proxy backs all three interfaces, and Events holds text records of
 * the notifications so scripts can poll them.
 */
namespace Elretra.Pcmover.CSCS.Pcmover
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using Elretra.Download.Contracts;
    using Elretra.Download.Proxies;
    using Elretra.PcmoverService.Infrastructure;
    using Elretra.Pcmover.ClientEngine;
    using Elretra.Tools.Helpers;
    using Elretra.Tools.Helpers.Wcf;

    public class DownloadWrapper
    {
        private IDownloadControlCallback _downloadControlCallback;
        private DownloadControlClient _controlProxy;
        private PcmoverModuleInstance _moduleInstance;
        private LlTraceSource Ts { get { return _moduleInstance.Ts; } }

        private ServiceInterfaces<IDownloadControl, IDownloadQuery> DownloadInterfaces { get; } =
            new ServiceInterfaces<IDownloadControl, IDownloadQuery>();

        public virtual IDownloadControl ControlInterface
        {
            get { return DownloadInterfaces.ControlInterface; }
            protected set { DownloadInterfaces.ControlInterface = value; }
        }

        /// <summary>
        /// Returns the control interface itself. This compiles only because IDownloadControl also
        /// inherits IDownloadMonitor, and the same holds for the query view below.
        /// </summary>
        public IDownloadMonitor MonitorInterface
        {
            get { return ControlInterface; }
        }

        public IDownloadQuery QueryInterface
        {
            get { return ControlInterface; }
        }

        public string HostName { get; private set; }

        public DownloadMonitorCallbacks MonitorCallbacks { get; } = new DownloadMonitorCallbacks();
        public DownloadControlCallbacks ControlCallbacks { get; } = new DownloadControlCallbacks();

        protected virtual bool HasControlInterface { get { return DownloadInterfaces.HasControlInterface; } }

        /// <summary>
        /// Built on first use and cached. It holds this wrapper's own ControlCallbacks and
        /// MonitorCallbacks objects, and their names are read at notification time, so setting them
        /// after connecting still works.
        /// </summary>
        public virtual IDownloadControlCallback DownloadControlCallback
        {
            get
            {
                if(_downloadControlCallback == null)
                {
                    _downloadControlCallback = new DownloadControlCallback(this, ControlCallbacks, MonitorCallbacks);
                }

                return _downloadControlCallback;
            }

            protected set { _downloadControlCallback = value; }
        }

        public virtual DownloadControlClient ControlProxy
        {
            get { return _controlProxy; }
            // Keeps the proxy and the control interface in step. Assigning null clears both, which
            // turns HasControlInterface false.
            set
            {
                _controlProxy = value;
                ControlInterface = value;
            }
        }

        internal SplitAndMerge.Interpreter InterpreterInstance { get { return _moduleInstance.InterpreterInstance; } }

        public EventCollector Events { get; } = new EventCollector();

        public DownloadWrapper(PcmoverModuleInstance moduleInstance)
        {
            this._moduleInstance = moduleInstance;
        }

        public bool StartConnection(string callback)
        {
            // The result of the task is discarded, so true only means the work was queued. The
            // real outcome reaches the script through the callback function.
            Task.Run(() => this.ConnectToDownloadService(callback));
            return true;
        }

        /// <summary>
        /// Every path reports to the script function: "Already connected", "Connected", the
        /// exception message, or "Failed to connect", each paired with true or false.
        /// </summary>
        private bool ConnectToDownloadService(string callback)
        {
            try
            {
                // A proxy that is no longer open is checked and replaced below.
                if (this.HasControlInterface && this.ControlProxy.State == CommunicationState.Opened)
                {
                    this._moduleInstance.RunCustomFunction(callback, true, "Already connected");
                    return true;
                }

                if (this.MakeConnection())
                {
                    this._moduleInstance.RunCustomFunction(callback, true, "Connected");
                    return true;
                }
            }
            catch (Exception e)
            {
                this._moduleInstance.RunCustomFunction(callback, false, e.Message);
                return false;
            }

            this._moduleInstance.RunCustomFunction(callback, false, "Failed to connect");
            return false;
        }

        private bool MakeConnection(EndpointAddress defaultAddress = null)
        {
            // With no address given, the fixed local pipe endpoint is used. HostName then takes
            // the URI host, here "localhost".
            EndpointAddress address = defaultAddress ?? new EndpointAddress("net.pipe://localhost/lldownload/v2.0056/control");
            this.HostName = address.Uri.Host;
            if (this.ConnectToDownloadControl(address))
            {
                return true;
            }

            return false;
        }

        private bool ConnectToDownloadControl(EndpointAddress endpointAddress)
        {
            // An existing proxy is checked with a cheap version call; if that fails it is aborted
            // and a new one is built.
            if (HasControlInterface)
            {
                try
                {
                    QueryInterface.GetDownloadVersion();
                    return true;
                }
                catch (Exception e)
                {
                    Ts.TraceException(e, "ConnectToDownloadControl");
                    // The stale proxy is aborted and cleared so that a new one can be built below.
                    CodeHelper.trycatch(ControlProxy.Abort);
                    ControlProxy = null;
                }
            }

            try
            {
                // The callback object is wrapped in an InstanceContext so the duplex channel can
                // deliver service calls to it.
                var context = new InstanceContext(DownloadControlCallback);

                var endpoint = new DownloadControlEndpoint(GetStandardBindingFactories());
                endpoint.Uri = endpointAddress.Uri;

                ControlProxy = new DownloadControlClient(context, endpoint.Binding, endpoint.EndpointAddress);
                ControlProxy.Open();
            }
            catch (Exception e)
            {
                // Build errors are traced and the proxy aborted and cleared; the caller sees false.
                Ts.TraceException(e, "ConnectToDownloadControl");
                CodeHelper.trycatch(() => ControlProxy?.Abort());
                ControlProxy = null;
            }
            // Reports whether a proxy now exists. After the catch it has been cleared, so this
            // gives false.
            return HasControlInterface;
        }

        private IEnumerable<BindingFactory> GetStandardBindingFactories()
        {
            return new ServiceBindingFactories_Framework();
        }
    }
}
