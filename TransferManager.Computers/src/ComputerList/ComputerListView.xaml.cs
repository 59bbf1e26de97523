using System.Windows.Controls;

namespace TransferManager.Computers.ComputerList
{
    public partial class ComputerListView : UserControl
    {
        public ComputerListView(ComputerListViewModel viewModel)
        {
            InitializeComponent();
            // The XAML's bindings resolve against this view model.
            DataContext = viewModel;
        }
    }
}
