/*
 * Code-behind for the vPro popup view. The constructor resolves VProViewModel through Unity,
 * passing the popup data in, makes it the DataContext, and sets itself as the popup's content.
 * Text direction follows the current UI culture.
 */
using Elretra.Tools.Popups;
using Unity;
using Unity.Resolution;
using PCmover.Infrastructure;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace EditionModule.Enterprise
{
    /// <summary>
    /// Interaction logic for VPro.xaml
    /// </summary>
    public partial class VPro : UserControl, IHasPopupData
    {
        public VProViewModel Vm { get; }

        public PopupData PopupData => Vm.PopupData;

        public VPro(IUnityContainer container, VProPopupData data)
        {
            InitializeComponent();
            FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // The override name "data" must match the VProViewModel constructor parameter name, or
            // Unity will not apply it.
            Vm = container.Resolve<VProViewModel>(new ParameterOverride("data", data));
            DataContext = Vm;
            // PopupData is read from the view model, so this is what the popup host displays.
            Vm.PopupData.Content = this;


        }


        private void EMASettingsPopup_Opened(object sender, EventArgs e)
        {
            //Password can't be bound, so the box is filled here when the popup opens
            EMAPassword.Password = Vm.EMASettings.Password;
        }
    }
}
