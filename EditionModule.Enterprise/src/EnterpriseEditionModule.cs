/*
 * Enterprise edition module that plugs into the Prism and Unity setup and serves as its own
 * edition data through BaseEditionData. Initialize registers it as IEditionModule in the container
 * it was built with, and DeferredInitialize registers it as IEditionData in whichever container is
 * passed. InitData then sets up the VPro feature from policy.
 */
using Unity;
using Unity.Lifetime;
using PCmover.Infrastructure;
using Prism.Modularity;

namespace EditionModule.Enterprise
{
    public class EnterpriseEditionModule : BaseEditionData, IModule, IEditionModule, IPcmoverModule
    {
        private readonly IUnityContainer _originalContainer;

        public IEditionData Data => this;

        public EnterpriseEditionModule(IUnityContainer container)
        {
            _originalContainer = container;
        }

        public void Initialize()
        {
            // ContainerControlledLifetimeManager makes every resolve of IEditionModule return this
            // same instance.
            _originalContainer.RegisterInstance(this as IEditionModule, new ContainerControlledLifetimeManager());
        }

        public bool DeferredInitialize(IUnityContainer container)
        {
            container.RegisterInstance(this as IEditionData, new ContainerControlledLifetimeManager());
            return true;
        }

        public void InitData(DefaultPolicy policy)
        {
            // When the policy hides the vPro link, the feature gets a null view type.
            var vProType = policy.findPCPagePolicy.ShowVproLink ? typeof(VPro) : null;

            VPro = new VProFeature(vProType);
        }
    }
}
