using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Proxies;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Service.Contracts;

namespace Elretra.PcmoverUnified.Proxies
{
    /// <summary>
    /// Duplex client of the unified service: the engine's operations as the engine's control client
    /// has them; the download service's, where their names are the engine's too, through its
    /// interfaces.
    /// </summary>
    public class PcmoverUnifiedClient : PcmoverControlClient<IPcmoverUnified>, IPcmoverUnified
    {
        /// <summary>
        /// The client is duplex, so callbackInstance must implement the callback contract of
        /// IPcmoverUnified.
        /// </summary>
        public PcmoverUnifiedClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }

        public void ConfigureMonitorCallbacksUnified(CallbackState monitorCallbackState) => Channel.ConfigureMonitorCallbacksUnified(monitorCallbackState);
        public AvailablePcmoverContracts GetAvailableContracts() => Channel.GetAvailableContracts();
        /// <summary>
        /// Download status and version come over this unified channel, not a separate download
        /// client.
        /// </summary>
        public DownloadStatusInfo GetDownloadStatus() => Channel.GetDownloadStatus();
        public Version GetDownloadVersion() => Channel.GetDownloadVersion();
        /// <summary>
        /// The cast picks the download service's operation rather than the engine's one of the same
        /// name. Callers reach these four only through an IDownloadMonitor or IDownloadControl
        /// reference.
        /// </summary>
        void IDownloadMonitor.ConfigureMonitorCallbacks(CallbackState monitorCallbackState) => ((IDownloadMonitor)Channel).ConfigureMonitorCallbacks(monitorCallbackState);
        bool IDownloadControl.BecomeController(CallbackState controlCallbackState) => ((IDownloadControl)Channel).BecomeController(controlCallbackState);
        void IDownloadControl.ConfigureControlCallbacks(CallbackState controlCallbackState) => ((IDownloadControl)Channel).ConfigureControlCallbacks(controlCallbackState);
        void IDownloadControl.StopBeingController() => ((IDownloadControl)Channel).StopBeingController();
        public void CancelPackage(string Id) => Channel.CancelPackage(Id);
        public ObservableCollection<DownloadPackage> GetDownloadPackages() => Channel.GetDownloadPackages();
        public void PerformPendingReboot() => Channel.PerformPendingReboot();
        public void ProcessAll() => Channel.ProcessAll();
        public void SetDataFile(string DataFile) => Channel.SetDataFile(DataFile);
        public void UpdateRunKey(string ValueName, string Value, bool Remove) => Channel.UpdateRunKey(ValueName, Value, Remove);
        /// <summary>
        /// The loader's operations also travel on the one unified channel.
        /// </summary>
        public LoaderInfo GetLoaderInfo(LoaderInfoFlags flags) => Channel.GetLoaderInfo(flags);
        public LoadResult Load(IDictionary environment) => Channel.Load(environment);
        public LoadResult Unload() => Channel.Unload();
        public bool UninstallLoader() => Channel.UninstallLoader();
    }
}
