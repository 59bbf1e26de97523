// Stand-in for the migration engine, PcmoverEngine.exe: the program that the loader service starts.
// It takes the loader's command line ("<path>" <stop event> <notify event> <loader pid> <token>
// <scheme>), serves the engine's query, monitor and control contracts on their endpoints over
// net.tcp, each client session on its own MockPcmoverControl (TransferManager.MockServices) over
// one shared MockPcmoverService, sets the notify event once it serves, and ends when the stop event
// is set. Started by hand (no arguments) it serves until it is killed.
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using TransferManager.MockServices;

namespace PcmoverEngine
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var ts = new LlTraceSource("PcmoverEngine");
            ts.Listeners.Add(new ConsoleTraceListener(true));
            Trace.AutoFlush = true;
            var service = new MockPcmoverService(ts);
            ServiceHost controlHost, monitorHost;
            try
            {
                controlHost = CreateHost(service, ts);
                monitorHost = CreateHost(service, ts, new PcmoverMonitorEndpoint(new ServiceBindingFactories_Framework()),
                    new PcmoverQueryEndpoint(new ServiceBindingFactories_Framework()));
            }
            catch (Exception ex)
            {
                ts.TraceException(ex);
                return (int)LoadResult.CannotCreateServiceHost;
            }

            var stop = args.Length > 1 ? OpenEvent(args[1], ts) : new EventWaitHandle(false, EventResetMode.ManualReset);
            if (args.Length > 2)
            {
                OpenEvent(args[2], ts).Set();
            }

            stop.WaitOne();
            controlHost.Close();
            monitorHost.Close();
            return (int)LoadResult.Success;
        }

        /// <summary>
        /// The loader's named event; where the runtime does not share it, a local one nobody sets.
        /// </summary>
        private static EventWaitHandle OpenEvent(string name, LlTraceSource ts)
        {
            try
            {
                return EventWaitHandle.OpenExisting(name);
            }
            catch (Exception ex)
            {
                ts.TraceException(ex, "OpenEvent " + name);
                return new EventWaitHandle(false, EventResetMode.ManualReset);
            }
        }

        /// <summary>
        /// The control host with no endpoints given, else the monitor host with them.
        /// </summary>
        private static ServiceHost CreateHost(MockPcmoverService service, LlTraceSource ts, params LlEndpoint[] endpoints)
        {
            var isControl = endpoints.Length == 0;
            var host = new ServiceHost(isControl ? typeof(MockPcmoverControl) : typeof(MockPcmoverMonitor));
            var behavior = host.Description.Behaviors.Find<ServiceBehaviorAttribute>();
            behavior.InstanceContextMode = InstanceContextMode.PerSession;
            behavior.ConcurrencyMode = ConcurrencyMode.Multiple;
            behavior.IncludeExceptionDetailInFaults = true;
            host.Description.Behaviors.Add(new SessionInstances(isControl
                ? (Func<OperationContext, object>)(c => new MockPcmoverControl(service, c.GetCallbackChannel<IPcmoverControlCallback>(), c.EndpointDispatcher.EndpointAddress))
                : c => new MockPcmoverMonitor(service, c.GetCallbackChannel<IPcmoverMonitorCallback>(), c.EndpointDispatcher.EndpointAddress)));

            foreach (var endpoint in isControl ? new LlEndpoint[] { new PcmoverControlEndpoint(new ServiceBindingFactories_Framework()) } : endpoints)
            {
                endpoint.Binding = endpoint.CreateBindingFromType(typeof(NetTcpBinding));
                host.AddServiceEndpoint(endpoint.Contract.ContractType, endpoint.Binding, endpoint.Uri);
                ts.TraceInformation("Serving " + endpoint.Uri);
            }

            host.Open();
            return host;
        }

        /// <summary>
        /// Makes each session's instance from the session's first call.
        /// </summary>
        private class SessionInstances : IServiceBehavior, IInstanceProvider
        {
            private readonly Func<OperationContext, object> _create;

            public SessionInstances(Func<OperationContext, object> create)
            {
                _create = create;
            }

            public object GetInstance(InstanceContext instanceContext) => _create(OperationContext.Current);

            public object GetInstance(InstanceContext instanceContext, Message message) => GetInstance(instanceContext);

            public void ReleaseInstance(InstanceContext instanceContext, object instance) => (instance as IDisposable)?.Dispose();

            public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
                foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
                    foreach (var endpoint in dispatcher.Endpoints)
                        endpoint.DispatchRuntime.InstanceProvider = this;
            }

            public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
                System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
            {
            }

            public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
            }
        }
    }
}
