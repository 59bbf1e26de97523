using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Prism.Events;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.UiEvents;
using TransferManager.PcmMonitors.PcmMonitorEvents;
using TransferManager.PcmMonitors.Transfers;
using Unity;

namespace TransferManager.ControlTransfer.ViewModels
{
    /// <summary>
    /// The transfers the console drives: each launch request gets a new driven transfer, which
    /// drives its computers until it ends.
    /// </summary>
    public class TransferCollection : ITransferCollection
    {
        private readonly IUnityContainer _container;
        private readonly IEventAggregator _eventAggregator;

        public TransferCollection(IUnityContainer container, IEventAggregator eventAggregator)
        {
            _container = container;
            _eventAggregator = eventAggregator;
            // Runs on the UI thread because Transfers is bound to the view.
            _eventAggregator.GetEvent<LaunchTransferRequest>().Subscribe(OnLaunchTransferRequest, ThreadOption.UIThread);
        }

        public ObservableCollection<TransferModel> Transfers { get; } = new ObservableCollection<TransferModel>();

        /// <summary>
        /// Only Preparing and Transferring count; any other state does not.
        /// </summary>
        public bool IsDrivingAnyTransfers => Transfers.Any(t => IsDriving(t.Transfer));

        private static bool IsDriving(IDriveTransfer transfer) =>
            transfer.State == DriveTransferState.Preparing || transfer.State == DriveTransferState.Transferring;

        private void OnLaunchTransferRequest(LaunchTransferRequestInfo launchInfo)
        {
            var transfer = _container.Resolve<IDriveTransfer>();
            var model = new TransferModel(launchInfo.Machines, transfer);
            Transfers.Add(model);
            // The monitors point at the transfer and the handler is attached before Start, so a
            // state change during Start is seen.
            SetMonitorsTransfer(model, transfer);
            transfer.PropertyChanged += (s, e) =>
            {
                // Leaving Preparing or Transferring frees the monitors, but the model stays listed
                // until Remove.
                if (e.PropertyName == nameof(IDriveTransfer.State) && !IsDriving(transfer))
                    SetMonitorsTransfer(model, null);
            };
            transfer.Start(launchInfo);
            _eventAggregator.GetEvent<DriveTransferStarted>().Publish(model);
        }

        private static void SetMonitorsTransfer(TransferModel model, IDriveTransfer transfer)
        {
            // Either machine may be null; only the ones present are set.
            if (model.Machines.OldMachine != null)
                model.Machines.OldMachine.Transfer = transfer;
            if (model.Machines.NewMachine != null)
                model.Machines.NewMachine.Transfer = transfer;
        }

        /// <summary>
        /// The transfer's reports are listed.
        /// </summary>
        public void ShowReports(TransferModel model) =>
            _eventAggregator.GetEvent<ShowReports>().Publish(model.Transfer.ReportFolder);

        /// <summary>
        /// The transfer is closed and leaves the list.
        /// </summary>
        public void Remove(TransferModel model)
        {
            model.Transfer.Close();
            // Clearing again is harmless if the state handler already did it.
            SetMonitorsTransfer(model, null);
            Transfers.Remove(model);
        }

        public void Dispose()
        {
            // Iterates over a copy of the list.
            foreach (var model in Transfers.ToList())
                model.Transfer.Dispose();
        }
    }
}
