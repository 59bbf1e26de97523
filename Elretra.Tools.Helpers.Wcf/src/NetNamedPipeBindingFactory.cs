using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// net.pipe, for clients on the same machine: the first parameter is the security mode.
    /// </summary>
    public class NetNamedPipeBindingFactory : BindingFactory
    {
        public NetNamedPipeBindingFactory()
        {
            Scheme = Uri.UriSchemeNetPipe;
            Type = typeof(NetNamedPipeBinding);
        }

        protected override Binding Create(string parameters)
        {
            return new NetNamedPipeBinding(GetParameter(parameters, 0, NetNamedPipeSecurityMode.None))
            {
                MaxReceivedMessageSize = MaxReceivedMessageSize,
                ReceiveTimeout = TimeSpan.MaxValue
            };
        }
    }
}
