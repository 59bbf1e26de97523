using Microsoft.Practices.Unity;
using Prism.Modularity;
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
        }

    }
}
