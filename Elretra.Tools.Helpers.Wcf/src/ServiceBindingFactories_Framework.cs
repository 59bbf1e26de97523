using System.Collections.Generic;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// The bindings of the .NET Framework: net.tcp and net.pipe.
    /// </summary>
    public class ServiceBindingFactories_Framework : List<BindingFactory>
    {
        public ServiceBindingFactories_Framework()
        {
            Add(new NetTcpBindingFactory());
            Add(new NetNamedPipeBindingFactory());
        }
    }
}
