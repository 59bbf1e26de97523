using Unity;
using Prism.Modularity;
using Prism.Regions;
using TransferManager.Infrastructure;
using TransferManager.Vpro.Views;

namespace TransferManager.Vpro
{

    /// <summary>
    /// Prism module that places the computer list into the vPro region; the view is resolved
    /// through Unity so its configuration dependency is injected.
    /// </summary>
    public class VproModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly RegionManager _regionManager;


        public VproModule(IUnityContainer container, RegionManager regionManager)
        {
            _container = container;
            _regionManager = regionManager;
        }

        public void Initialize()
        {
            // The factory runs when the region is shown, not at initialization, so the view is
            // built after all registrations are in place.
            _regionManager.RegisterViewWithRegion(RegionNames.VproRegion, () => _container.Resolve<VproView>());
        }
    }
}
