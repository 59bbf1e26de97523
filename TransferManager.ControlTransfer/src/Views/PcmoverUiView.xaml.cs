/*
 * WPF view for the transfer UI. The design-time constructor reads its view model from the existing
 * DataContext. The runtime constructor builds the view model from both containers and the monitor,
 * then sets it as the DataContext.
 */
using System;
using System.Windows.Controls;
using Unity;
using TransferManager.ControlTransfer.ViewModels;
using TransferManager.PcmMonitors.Computers;

namespace TransferManager.ControlTransfer.Views
{
    public partial class PcmoverUiView : UserControl
    {
        public PcmoverUiViewModel Vm { get; }

        [Obsolete("For Design only")]
        public PcmoverUiView()
        {
            InitializeComponent();
            // The "as" cast leaves Vm null when the DataContext is not a PcmoverUiViewModel.
            Vm = this.DataContext as PcmoverUiViewModel;
        }

        public PcmoverUiView(IUnityContainer originalContainer, IUnityContainer container, PcmMonitor mon)
        {
            InitializeComponent();
            Vm = new PcmoverUiViewModel(originalContainer, container, mon);
            DataContext = Vm;
        }
    }
}
