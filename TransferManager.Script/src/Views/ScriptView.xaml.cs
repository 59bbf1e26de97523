using System.Windows.Controls;
using TransferManager.Script.ViewModels;

namespace TransferManager.Script.Views
{
    public partial class ScriptView : UserControl
    {
        public ScriptView(ScriptViewModel viewModel)
        {
            InitializeComponent();
            // The XAML bindings resolve against this injected view model.
            DataContext = viewModel;
        }
    }
}
