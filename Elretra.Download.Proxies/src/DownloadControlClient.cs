using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Elretra.Download.Contracts;
using Elretra.Service.Contracts;

namespace Elretra.Download.Proxies
{
    /// <summary>
    /// Duplex client of the download control contract.
    /// </summary>
    public class DownloadControlClient : DownloadMonitorClient<IDownloadControl>, IDownloadControl
    {
        /// <summary>
        /// The callback instance must hold an IDownloadControlCallback so that control callbacks
        /// have a target.
        /// </summary>
        public DownloadControlClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }

        /// <summary>
        /// The wire names come from the contract's Name values, so these methods keep their short
        /// names. A faulted channel makes each call throw.
        /// </summary>
        public bool BecomeController(CallbackState controlCallbackState) => Channel.BecomeController(controlCallbackState);
        public void ConfigureControlCallbacks(CallbackState controlCallbackState) => Channel.ConfigureControlCallbacks(controlCallbackState);
        public void StopBeingController() => Channel.StopBeingController();
        public void CancelPackage(string Id) => Channel.CancelPackage(Id);
        public ObservableCollection<DownloadPackage> GetDownloadPackages() => Channel.GetDownloadPackages();
        public void PerformPendingReboot() => Channel.PerformPendingReboot();
        public void ProcessAll() => Channel.ProcessAll();
        public void SetDataFile(string DataFile) => Channel.SetDataFile(DataFile);
        public void UpdateRunKey(string ValueName, string Value, bool Remove) => Channel.UpdateRunKey(ValueName, Value, Remove);
    }
}
