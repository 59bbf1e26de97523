using System.Windows.Controls;
using TransferManager.Infrastructure;

namespace TransferManager.Vpro.Views
{

    public partial class VproView : UserControl
    {
        #region Constructor
        public VproView(ITransferManagerConfiguration config)
        {
            InitializeComponent();
            if (config.UseScript == false)
            {
                // Index 4 is the fifth column, "Script", in the XAML; reordering or adding columns
                // before it would remove the wrong one.
                this.gv.Columns.RemoveAt(4);
            }

        }

        #endregion
    }

}
