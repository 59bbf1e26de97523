using Prism.Modularity;
using TransferManager.Computers.AddedComputers;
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
        /// The computers added by hand, one collection for the application, listening from now on.
        /// </summary>
        public void Initialize()
        {
            _container.RegisterInstance(_container.Resolve<AddedComputerCollection>());
        }
    }
}
