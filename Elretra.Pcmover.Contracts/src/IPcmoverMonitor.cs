using System.ServiceModel;
using Elretra.Service.Contracts;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Queries plus the engine's change notifications, which each session switches on or off.
    /// </summary>
    [ServiceContract(Namespace = ContractConstants.Namespace, CallbackContract = typeof(IPcmoverMonitorCallback))]
    public interface IPcmoverMonitor : IPcmoverQuery
    {
        [OperationContract]
        void ConfigureMonitorCallbacks(CallbackState monitorCallbackState);
    }
}
