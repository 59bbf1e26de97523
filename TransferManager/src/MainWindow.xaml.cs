using System.ComponentModel;
using System.Windows;
using TransferManager.ViewModels;

namespace TransferManager
{
    public partial class MainWindow : Window
    {
        private readonly MainWindowViewModel _viewModel;

        public MainWindow(MainWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = _viewModel = viewModel;
        }

        /// <summary>
        /// The window stays until the view model has asked about running transfers and shut the
        /// application down.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            _viewModel.WindowClosing.Execute();
        }
    }
}
