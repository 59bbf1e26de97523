namespace Elretra.Pcmover.CSCS.Pcmover
{
    using System;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using Elretra.Pcmover.ClientEngine;
    using Elretra.Pcmover.Contracts;
    using Elretra.Pcmover.Proxies;
    using Elretra.PcmoverService.Infrastructure;
    using Elretra.Tools.Helpers.Wcf;
    using SplitAndMerge;

    /// <summary>
    /// Script view of the engine on this machine: one control connection, with script callbacks,
    /// an event log and the clients of its activities.
    /// </summary>
    public class PcmoverWrapper : IPcmoverClientEngine
    {
        private readonly PcmoverModuleInstance _moduleInstance;
        private PcmoverControlClient _controlProxy;

        public PcmoverWrapper(PcmoverModuleInstance moduleInstance)
        {
            _moduleInstance = moduleInstance;
        }

        public PcmoverControlCallbacks ControlCallbacks { get; } = new PcmoverControlCallbacks();

        public PcmoverMonitorCallbacks MonitorCallbacks { get; } = new PcmoverMonitorCallbacks();

        public EventCollector Events { get; } = new EventCollector();

        /// <summary>
        /// This is null until a connection has opened.
        /// </summary>
        public IPcmoverControl ControlInterface => _controlProxy;

        public ActivityClientCollection ActivityClients { get; } = new ActivityClientCollection();

        internal Interpreter InterpreterInstance => _moduleInstance.InterpreterInstance;

        /// <summary>
        /// Returns at once and always reports true; the result reaches the named script function
        /// from a worker thread, as for the other wrappers.
        /// </summary>
        public bool StartConnection(string callback)
        {
            // Failures are caught in ConnectToEngine and reach the script through the callback,
            // never through this return value.
            Task.Run(() => ConnectToEngine(callback));
            return true;
        }

        private void ConnectToEngine(string callback)
        {
            try
            {
                // An open connection is kept, and the callback still gets true.
                if (_controlProxy?.State == CommunicationState.Opened)
                {
                    _moduleInstance.RunCustomFunction(callback, true, "Already connected");
                    return;
                }

                var endpoint = new PcmoverControlEndpoint(new ServiceBindingFactories_Framework());
                // The endpoint's own binding is replaced with a TCP binding.
                endpoint.Binding = endpoint.CreateBindingFromType(typeof(NetTcpBinding));
                var client = new PcmoverControlClient(
                    new InstanceContext(new PcmoverControlCallback(this, ControlCallbacks, MonitorCallbacks)),
                    endpoint.Binding,
                    endpoint.EndpointAddress);
                // Open throws on failure, so the proxy is set only once it is open, and a failed
                // attempt leaves the earlier proxy in place.
                client.Open();
                _controlProxy = client;
                _moduleInstance.RunCustomFunction(callback, true, "Connected");
            }
            catch (Exception e)
            {
                _moduleInstance.Ts.TraceException(e, nameof(ConnectToEngine));
                // The script gets false along with the exception's message.
                _moduleInstance.RunCustomFunction(callback, false, e.Message);
            }
        }

        /// <summary>
        /// A client for one activity, whose Callbacks name script functions.
        /// </summary>
        public ActivityClientWrapper CreateActivityClient() => new ActivityClientWrapper(this);

        public void Progress(ActivityInfo activityInfo, ProgressInfo progressInfo)
        {
            ActivityClients.OnProgress(activityInfo, progressInfo);
        }

        public void OnActivityChanged(ActivityInfo activityInfo, MonitorChangeType change)
        {
            // Only changes reach the activity clients; added and removed activities are dropped.
            if (change == MonitorChangeType.Changed)
            {
                ActivityClients.OnActivityInfoChanged(activityInfo);
            }
        }
    }
}
