using Unity;
using Prism.Modularity;
using Prism.Regions;
using TransferManager.Infrastructure;
using TransferManager.Script.Views;

namespace TransferManager.Script
{
    /// <summary>
    /// Prism module that places the script screen into the shell's script region when the module
    /// loads.
    /// </summary>
    public class ScriptModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly RegionManager _regionManager;

        public ScriptModule(IUnityContainer container, RegionManager regionManager)
        {
            _container = container;
            _regionManager = regionManager;
        }

        public void Initialize()
        {
            // Registering a factory lets the region resolve the view through Unity when it is
            // first shown, so the view's own dependencies are injected then.
            _regionManager.RegisterViewWithRegion(RegionNames.ScriptRegion, () => _container.Resolve<ScriptView>());
        }
    }
}
