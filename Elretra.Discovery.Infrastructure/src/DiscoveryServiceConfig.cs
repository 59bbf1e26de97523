using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Elretra.Discovery.Infrastructure
{
    /// <summary>
    /// Where a discovery or announcement service is; one made with no arguments names none.
    /// </summary>
    public class DiscoveryServiceConfig
    {
        public DiscoveryServiceConfig()
        {
        }

        /// <param name="binding">The binding to reach it; null for net.tcp without security.</param>
        public DiscoveryServiceConfig(string name, string scheme, int port, string host, string path, Binding binding)
        {
            Name = name;
            Address = new UriBuilder(scheme, host, port, path).Uri;
            Binding = binding ?? new NetTcpBinding(SecurityMode.None);
        }

        public string Name { get; }

        public Uri Address { get; }

        public Binding Binding { get; }
    }
}
