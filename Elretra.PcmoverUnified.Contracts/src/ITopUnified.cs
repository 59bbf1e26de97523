/*
 * Declares the top-level duplex service contract: flags naming which contract groups are
 * available, a one-way callback that reports changes to them, and operations to read them and set
 * the monitor callback state.
 */
using System.ServiceModel;
using Elretra.Service.Contracts;

namespace Elretra.PcmoverUnified.Contracts
{
    [System.Flags]
    public enum AvailablePcmoverContracts
    {
        None = 0,
        LoaderService = 1,
        LoaderUi = 2,
        Pcmover = 4,
        Download = 8,

        // Other names of the values above; Loader is either loader.
        Loader = LoaderService | LoaderUi,
        PcmoverControl = Pcmover,
        Control = Pcmover,
        DownloadControl = Download,
        DownloadMonitor = Download
    }

    public interface ITopUnifiedCallback
    {
        /// <summary>
        /// One-way, so the service sends the new flag set without waiting for the client's handler
        /// to finish.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void AvailableContractsChanged(AvailablePcmoverContracts availableContracts);
    }

    /// <summary>
    /// SessionMode.Required keeps each client's calls on one session channel, which the duplex
    /// callback needs to reach that client.
    /// </summary>
    [ServiceContract(Namespace = ContractConstants.Namespace,
        SessionMode = SessionMode.Required,
        CallbackContract = typeof(ITopUnifiedCallback))]
    public interface ITopUnified
    {
        [OperationContract]
        void ConfigureMonitorCallbacksUnified(CallbackState monitorCallbackState);

        [OperationContract]
        AvailablePcmoverContracts GetAvailableContracts();
    }
}
