using System.Collections.Generic;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// The bindings that a .NET Standard 2.0 client has: net.tcp only.
    /// </summary>
    public class ServiceBindingFactories_S20 : List<BindingFactory>
    {
        public ServiceBindingFactories_S20()
        {
            Add(new NetTcpBindingFactory());
        }
    }
}
