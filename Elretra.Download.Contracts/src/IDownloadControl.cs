using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;
using Elretra.Service.Contracts;

namespace Elretra.Download.Contracts
{
    /// <summary>
    /// Queries only; this contract has no callbacks.
    /// </summary>
    [ServiceContract(Namespace = ContractConstants.Namespace)]
    public interface IDownloadQuery
    {
        [OperationContract] DownloadStatusInfo GetDownloadStatus();
        [OperationContract] Version GetDownloadVersion();
    }

    [ServiceContract(Namespace = ContractConstants.Namespace, CallbackContract = typeof(IDownloadMonitorCallback))]
    public interface IDownloadMonitor : IDownloadQuery
    {
        /// <summary>
        /// This operation is named apart, like the control operations below.
        /// </summary>
        [OperationContract(Name = "ConfigureDownloadMonitorCallbacks")] void ConfigureMonitorCallbacks(CallbackState monitorCallbackState);
    }

    /// <summary>
    /// Drives the download manager; one session at a time is its controller. The operations that
    /// the engine's contracts also have are named apart, so that one contract can hold both.
    /// </summary>
    [ServiceContract(Namespace = ContractConstants.Namespace, CallbackContract = typeof(IDownloadControlCallback))]
    public interface IDownloadControl : IDownloadMonitor
    {
        /// <summary>
        /// Returns false when this session did not become the controller.
        /// </summary>
        [OperationContract(Name = "BecomeDownloadController")] bool BecomeController(CallbackState controlCallbackState);
        [OperationContract(Name = "ConfigureDownloadControlCallbacks")] void ConfigureControlCallbacks(CallbackState controlCallbackState);
        [OperationContract(Name = "StopBeingDownloadController")] void StopBeingController();
        /// <summary>
        /// The parameter names are part of the messages, so renaming them changes what the service
        /// receives.
        /// </summary>
        [OperationContract] void CancelPackage(string Id);
        [OperationContract] ObservableCollection<DownloadPackage> GetDownloadPackages();
        [OperationContract] void PerformPendingReboot();
        [OperationContract] void ProcessAll();
        [OperationContract] void SetDataFile(string DataFile);
        [OperationContract] void UpdateRunKey(string ValueName, string Value, bool Remove);
    }

    /// <summary>
    /// Callback contracts are named by CallbackContract and carry no ServiceContract attribute.
    /// </summary>
    public interface IDownloadMonitorCallback
    {
        /// <summary>
        /// One-way, so the service does not wait for the client to handle them.
        /// </summary>
        [OperationContract(IsOneWay = true)] void DownloadStatusChanged(DownloadStatusInfo statusInfo);
    }

    public interface IDownloadControlCallback : IDownloadMonitorCallback
    {
        [OperationContract(IsOneWay = true)] void DisplayDownloadError(IEnumerable<string> FailedPackages);
        [OperationContract(IsOneWay = true)] void DownloadCompleted(bool restart);
        [OperationContract(IsOneWay = true)] void PackageUpdated(DownloadPackage package);
        [OperationContract(IsOneWay = true)] void TimeToReboot();
    }
}
