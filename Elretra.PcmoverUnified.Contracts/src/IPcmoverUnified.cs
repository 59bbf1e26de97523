using System.ServiceModel;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;

namespace Elretra.PcmoverUnified.Contracts
{
    /// <summary>
    /// The engine's, the download service's and the loader's contracts in one session, with the
    /// contracts that are available at the moment.
    /// </summary>
    [ServiceContract(Namespace = ContractConstants.Namespace,
        SessionMode = SessionMode.Required,
        CallbackContract = typeof(IPcmoverUnifiedCallback))]
    public interface IPcmoverUnified : ITopUnified, IPcmoverControl, IDownloadControl, IPcmoverLoaderBase
    {
    }

    public interface IPcmoverUnifiedCallback : ITopUnifiedCallback, IPcmoverControlCallback, IDownloadControlCallback
    {
    }
}
