using Elretra.Tools.Popups;
using Unity;
using Unity.Resolution;
using PCmover.Infrastructure;
using System.Windows.Controls;
using TransferManager.Vpro.ViewModels;

namespace TransferManager.Vpro.Views
{
    public partial class EmaLogonView : UserControl, IHasPopupData
    {
        #region Constructor
        public EmaLogonView(IUnityContainer container, EMAdata emaData)
        {
            InitializeComponent();

            // The ParameterOverride name must match the constructor parameter "emaData" exactly,
            // or Unity will not apply the override.
            this.Vm = container.Resolve<EmaLogonViewModel>(new ParameterOverride("emaData", emaData));
            this.DataContext = Vm;
            // The popup shows this view as its content, so the view model's popup data must point
            // back here before it is opened.
            this.Vm.PopupData.Content = this;
        }
        #endregion


        #region Implements IHasPopupData

        public EmaLogonViewModel Vm { get; }

        public PopupData PopupData
        {
            get => Vm.PopupData;
        }
        #endregion
    }
}
