using System.Windows.Controls;
using TransferManager.Infrastructure;
using TransferManager.Vpro.ViewModels;

namespace TransferManager.Vpro.Views
{

    public partial class VproView : UserControl
    {
        #region Constructor
        public VproView(ITransferManagerConfiguration config, VproViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            if (!config.UseScript)
            {
                // Index 4 is the fifth column, "Script", in the XAML; reordering or adding columns
                // before it would remove the wrong one.
                this.gv.Columns.RemoveAt(4);
            }

        }

        #endregion
    }

}
