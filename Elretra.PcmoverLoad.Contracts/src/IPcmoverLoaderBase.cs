/*
 * Declares the WCF service contract under the versioned namespace: a client can read loader info,
 * load with an environment dictionary, unload, or uninstall the loader.
 */
using System.Collections;
using System.ServiceModel;

namespace Elretra.PcmoverLoad.Contracts
{
    [ServiceContract (Namespace = ContractConstants.Namespace)]
    public interface IPcmoverLoaderBase
    {
		[OperationContract]
		LoaderInfo GetLoaderInfo(LoaderInfoFlags flags);

		[OperationContract]
        LoadResult Load(IDictionary environment);

        [OperationContract]
        LoadResult Unload();

		[OperationContract]
		bool UninstallLoader();
    }
}
