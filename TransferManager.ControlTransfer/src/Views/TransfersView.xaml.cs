using System.Windows;
using System.Windows.Controls;
using TransferManager.ControlTransfer.ViewModels;
using TransferManager.Infrastructure;
using TransferManager.PcmMonitors.Transfers;

namespace TransferManager.ControlTransfer.Views
{
    /// <summary>
    /// The list of the console's transfers.
    /// </summary>
    public partial class TransfersView : UserControl
    {
        private readonly TransferCollection _transfers;

        public TransfersView(ITransferCollection transfers)
        {
            InitializeComponent();
            // Only a TransferCollection is accepted; any other ITransferCollection throws
            // InvalidCastException here.
            _transfers = (TransferCollection)transfers;
            DataContext = _transfers;
        }

        /// <summary>
        /// The clicked element's DataContext must be a TransferModel, or the cast throws.
        /// </summary>
        private void OnReports(object sender, RoutedEventArgs e) =>
            _transfers.ShowReports((TransferModel)((FrameworkElement)sender).DataContext);

        private void OnClose(object sender, RoutedEventArgs e) =>
            _transfers.Remove((TransferModel)((FrameworkElement)sender).DataContext);
    }
}
