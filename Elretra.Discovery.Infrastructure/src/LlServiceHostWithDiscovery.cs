using System;
using System.ServiceModel.Discovery;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.Discovery.Infrastructure
{
    /// <summary>
    /// Service host that answers WS-Discovery probes and announces its endpoints over UDP. Where
    /// the runtime cannot serve UDP discovery, the host opens without it.
    /// </summary>
    public class LlServiceHostWithDiscovery : LlServiceHost
    {
        public LlServiceHostWithDiscovery(object singletonInstance, LlTraceSource ts)
            : base(singletonInstance, ts)
        {
        }

        protected override void AddEndpoints()
        {
            base.AddEndpoints();

            var discovery = new ServiceDiscoveryBehavior();
            discovery.AnnouncementEndpoints.Add(new UdpAnnouncementEndpoint());
            Description.Behaviors.Add(discovery);
            try
            {
                AddServiceEndpoint(new UdpDiscoveryEndpoint());
            }
            catch (Exception ex)
            {
                Ts?.TraceException(ex, "Discovery is not available");
                Description.Behaviors.Remove(discovery);
            }
        }

        public static T CreateDiscoveryHost<T>(Func<T> factory, bool throwOnError) where T : LlServiceHostWithDiscovery
        {
            return CreateHost(factory, throwOnError);
        }
    }
}
