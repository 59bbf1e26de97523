using System.ServiceModel;

namespace Elretra.PcmoverLoad.Contracts
{
    /// <summary>
    /// The loader contract as the loader Windows service serves it.
    /// </summary>
    [ServiceContract(Namespace = ContractConstants.Namespace)]
    public interface IPcmoverLoaderService : IPcmoverLoaderBase
    {
    }
}
