using Prism.Modularity;
using Prism.Regions;
using TransferManager.Computers.AddedComputers;
using TransferManager.Computers.ComputerList;
using TransferManager.Infrastructure;
using Unity;

namespace TransferManager.Computers
{
    public class ComputersModule : IModule
    {
        private readonly IUnityContainer _container;

        public ComputersModule(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// The computers added by hand, one collection for the application, listening from now on;
        /// and the list of computers in its region.
        /// </summary>
        public void Initialize()
        {
            _container.RegisterInstance(_container.Resolve<AddedComputerCollection>());
            _container.Resolve<RegionManager>().RegisterViewWithRegion(RegionNames.ServicesRegion, () => _container.Resolve<ComputerListView>());
        }
    }
}
