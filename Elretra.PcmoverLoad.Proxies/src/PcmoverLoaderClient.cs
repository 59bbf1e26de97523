/*
 * Forwards each loader operation to a WCF channel built from the binding and endpoint given at
 * construction, so callers use the IPcmoverLoaderBase contract without handling the channel
 * themselves.
 */
using Elretra.PcmoverLoad.Contracts;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Collections;

namespace Elretra.PcmoverLoad.Proxies
{
    /// <summary>
    /// TChannel must itself implement IPcmoverLoaderBase, so the inherited Channel property exposes
    /// the same operations this class forwards unchanged.
    /// </summary>
    public class PcmoverLoaderClient<TChannel> :
        ClientBase<TChannel>, IPcmoverLoaderBase
        where TChannel : class, IPcmoverLoaderBase
    {
        public PcmoverLoaderClient(Binding binding, EndpointAddress remoteAddress):
            base(binding, remoteAddress)
        {

        }

        public LoaderInfo GetLoaderInfo(LoaderInfoFlags flags)
        {
            return Channel.GetLoaderInfo(flags);
        }

        public LoadResult Load(IDictionary environment)
        {
            return Channel.Load(environment);
        }

        public LoadResult Unload()
        {
            return Channel.Unload();
        }

        public bool UninstallLoader()
        {
            return Channel.UninstallLoader();
        }
    }
}
