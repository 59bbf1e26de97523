using System.ServiceModel;

namespace Elretra.PcmoverLoad.Contracts
{
    /// <summary>
    /// The loader contract as a loader running in the user's session serves it.
    /// </summary>
    [ServiceContract(Namespace = ContractConstants.Namespace)]
    public interface IPcmoverLoaderUi : IPcmoverLoaderBase
    {
    }
}
