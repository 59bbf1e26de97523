using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Threading.Tasks;
using Elretra.Tools.Helpers;

namespace Elretra.Discovery.Infrastructure
{
    /// <summary>
    /// Finds service endpoints through its discovery methods and hands each one found or lost to
    /// the overrides. A search is one pass over all enabled methods between OnDiscoveryBegin and
    /// OnDiscoveryEnd; methods that can watch report changes between searches too.
    /// </summary>
    public class DiscoveryCustomer : IDiscoveryOutput
    {
        private readonly List<IDiscoveryMethod> _methods = new List<IDiscoveryMethod>();

        public DiscoveryCustomer(LlTraceSource ts)
        {
            Ts = ts;
        }

        public LlTraceSource Ts { get; }

        protected void AddDiscoveryMethod(IDiscoveryMethod method)
        {
            // A disabled method is neither kept nor monitored.
            if (!method.IsEnabled)
            {
                return;
            }

            lock (_methods)
            {
                _methods.Add(method);
            }

            // Monitoring starts as soon as the method is added, so found and lost endpoints can
            // reach the overrides before any search and from other threads.
            if (method.StartMonitoring())
            {
                Ts?.TraceVerbose($"{method.GetType().Name} is monitoring");
            }
        }

        public async Task FindAsync()
        {
            List<IDiscoveryMethod> methods;
            lock (_methods)
            {
                // The copy means a method added during a search joins the next search.
                methods = _methods.ToList();
            }

            OnDiscoveryBegin();
            // All methods run at once, with synchronous ones on worker threads, and OnDiscoveryEnd
            // waits for the slowest. A method that throws makes FindAsync throw here, before
            // OnDiscoveryEnd.
            await Task.WhenAll(methods.Select(m => m.UseAsync ? m.FindEndpointsAsync() : Task.Run(() => m.FindEndpoints())));
            OnDiscoveryEnd();
        }

        protected virtual void OnDiscoveryBegin()
        {
            Ts?.TraceVerbose("Discovery begins");
        }

        protected virtual void OnDiscoveryEnd()
        {
            Ts?.TraceVerbose("Discovery ends");
        }

        public void FireEndpointChange(EndpointAddress address, DiscoveryEndpointChange change)
        {
            // Any change other than Added counts as lost.
            if (change == DiscoveryEndpointChange.Added)
                OnEndpointFound(address);
            else
                OnEndpointLost(address);
        }

        public void FireEndpointChange(EndpointDiscoveryMetadata metadata, DiscoveryEndpointChange change)
        {
            if (change == DiscoveryEndpointChange.Added)
                OnEndpointFound(metadata);
            else
                OnEndpointLost(metadata);
        }

        /// <summary>
        /// These may be called on worker or announcement threads, during a search or between
        /// searches.
        /// </summary>
        protected virtual void OnEndpointFound(EndpointDiscoveryMetadata edm)
        {
        }

        protected virtual void OnEndpointLost(EndpointDiscoveryMetadata edm)
        {
        }

        protected virtual void OnEndpointFound(EndpointAddress address)
        {
        }

        protected virtual void OnEndpointLost(EndpointAddress address)
        {
        }
    }
}
