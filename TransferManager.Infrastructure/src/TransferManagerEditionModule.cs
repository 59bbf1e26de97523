using PCmover.Infrastructure;
using Unity;
using Unity.Lifetime;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// The edition of the wizards that the console hosts: the console offers vPro in its own tab,
    /// so the wizard offers no vPro popup.
    /// </summary>
    public class TransferManagerEditionModule : BaseEditionData, IEditionModule, IPcmoverModule
    {
        public IEditionData Data => this;

        public bool DeferredInitialize(IUnityContainer container)
        {
            container.RegisterInstance<IEditionData>(this, new ContainerControlledLifetimeManager());
            return true;
        }

        public void InitData(DefaultPolicy policy)
        {
            VPro = new VProFeature(null);
        }
    }
}
