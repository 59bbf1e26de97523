using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Elretra.Download.Contracts;
using Elretra.Service.Contracts;

namespace Elretra.Download.Proxies
{
    /// <summary>
    /// Duplex client of the download monitor contract or of one derived from it.
    /// </summary>
    public class DownloadMonitorClient<TChannel> : DuplexClientBase<TChannel>, IDownloadMonitor
        where TChannel : class, IDownloadMonitor
    {
        /// <summary>
        /// TChannel lets a derived contract's client reuse these monitor operations over its own
        /// channel.
        /// </summary>
        public DownloadMonitorClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }

        public void ConfigureMonitorCallbacks(CallbackState monitorCallbackState) => Channel.ConfigureMonitorCallbacks(monitorCallbackState);
        public DownloadStatusInfo GetDownloadStatus() => Channel.GetDownloadStatus();
        public Version GetDownloadVersion() => Channel.GetDownloadVersion();
    }
}
