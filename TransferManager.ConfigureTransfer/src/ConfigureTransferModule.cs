/*
 * Makes the configure-transfer view appear in its named region once Prism initializes the module.
 */
using Prism.Modularity;
using Prism.Regions;
using Unity;
using TransferManager.Infrastructure;
using TransferManager.ConfigureTransfer.Views;

namespace TransferManager.ConfigureTransfer
{
    public class ConfigureTransferModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly RegionManager _regionManager;

        public ConfigureTransferModule(IUnityContainer container, RegionManager regionManager)
        {
            _container = container;
            _regionManager = regionManager;
        }

        public void Initialize()
        {
            // The factory runs when the region needs the view, so the view and its dependencies
            // are built by the Unity container at that time.
            _regionManager.RegisterViewWithRegion(
                RegionNames.ConfigureTransferRegion,
                () => _container.Resolve<ConfigureTransferView>());
        }
    }
}
