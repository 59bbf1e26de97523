using EditionModule.Enterprise;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// The edition of the wizards that the console hosts: the Enterprise edition, made without a
    /// container of its own, as the wizard's host gives it its container.
    /// </summary>
    public class TransferManagerEditionModule : EnterpriseEditionModule
    {
        public TransferManagerEditionModule() : base(null)
        {
        }
    }
}
