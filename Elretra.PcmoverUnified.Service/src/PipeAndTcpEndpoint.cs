/*
 * Defines an endpoint with net.pipe and net.tcp schemes, registered in the constructor, and
 * exposes the address for each scheme through GetEndpoint.
 */
using System;
using System.ServiceModel;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.PcmoverUnified.Service
{
    public class PipeAndTcpEndpoint : MultiSchemeEndpoint
    {
        public EndpointAddress PipeEndpoint => GetEndpoint(Uri.UriSchemeNetPipe);

        public EndpointAddress TcpEndpoint => GetEndpoint(Uri.UriSchemeNetTcp);
        public PipeAndTcpEndpoint() 
        {
            AddScheme(Uri.UriSchemeNetPipe);
            AddScheme(Uri.UriSchemeNetTcp);
        }

    }
}
