namespace Elretra.Pcmover.CSCS.Pcmover
{
    using System;
    using System.Security.Principal;
    using Elretra.PcmoverUnified.Contracts;
    using Elretra.PcmoverUnified.Service;

    /// <summary>
    /// Script view of the unified contracts, as one session of the module's unified state; changes
    /// of the available contracts go to its event log.
    /// </summary>
    public class UnifiedClientWrapper : UnifiedClient, ITopUnifiedCallback
    {
        private readonly string _sessionId = Guid.NewGuid().ToString();

        public UnifiedClientWrapper(PcmoverModuleInstance moduleInstance, UnifiedStateWrapper unifiedState)
            : base(unifiedState)
        {
            CurrentUnifiedCallback = new PcmoverUnifiedCallback(this, null, null, null, null);
        }

        public EventCollector Events { get; } = new EventCollector();

        public override string CurrentSessionId => _sessionId;

        public override IPcmoverUnifiedCallback CurrentUnifiedCallback { get; }

        public override IIdentity SecurityPrimaryIdentity => null;

        public override WindowsIdentity SecurityWindowsIdentity => null;

        public override string CallerScheme => null;

        public void AvailableContractsChanged(AvailablePcmoverContracts availableContracts)
        {
            Events.QueueEvent($"{nameof(AvailableContractsChanged)}:{availableContracts}");
        }
    }
}
