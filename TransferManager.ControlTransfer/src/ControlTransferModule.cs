/*
 * Registers the transfer services in the Unity container and adds the transfers view to its region
 * when Prism calls Initialize.
 */
using Unity;
using Prism.Modularity;
using Prism.Regions;
using TransferManager.ControlTransfer.Views;
using TransferManager.Infrastructure;
using TransferManager.ControlTransfer.ViewModels;
using TransferManager.PcmMonitors.Transfers;

namespace TransferManager.ControlTransfer
{
    public class ControlTransferModule : IModule
    {
        private readonly IUnityContainer _container;

        public ControlTransferModule(IUnityContainer container)
        {
            _container = container;
        }

        public void Initialize()
        {
            // Each resolve of IDriveTransfer gets a new DriveTransfer, since no lifetime manager
            // is given to this registration.
            _container.RegisterType<IDriveTransfer, DriveTransfer>();
            // Registering a resolved TransferCollection instance makes every later
            // ITransferCollection resolve return that one object.
            _container.RegisterInstance<ITransferCollection>(_container.Resolve<TransferCollection>());
            // TransfersView is resolved in the factory when the region asks for it, not here.
            _container.Resolve<RegionManager>().RegisterViewWithRegion(RegionNames.TransfersRegion, () => _container.Resolve<TransfersView>());
        }

    }
}
