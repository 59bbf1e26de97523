using System.Windows.Controls;
using TransferManager.ConfigureTransfer.ViewModels;

namespace TransferManager.ConfigureTransfer.Views
{
    public partial class ConfigureTransferView : UserControl
    {
        public ConfigureTransferView(ConfigureTransferViewModel viewModel)
        {
            InitializeComponent();
            // The XAML's bindings resolve against this view model.
            DataContext = viewModel;
        }
    }
}
