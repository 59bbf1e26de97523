using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// net.tcp: the first parameter is the security mode.
    /// </summary>
    public class NetTcpBindingFactory : BindingFactory
    {
        public NetTcpBindingFactory()
        {
            Scheme = Uri.UriSchemeNetTcp;
            Type = typeof(NetTcpBinding);
        }

        protected override Binding Create(string parameters)
        {
            // Without a first parameter, security is None. The MaxValue receive timeout keeps an
            // idle session open.
            return new NetTcpBinding(GetParameter(parameters, 0, SecurityMode.None))
            {
                MaxReceivedMessageSize = MaxReceivedMessageSize,
                ReceiveTimeout = TimeSpan.MaxValue
            };
        }
    }
}
