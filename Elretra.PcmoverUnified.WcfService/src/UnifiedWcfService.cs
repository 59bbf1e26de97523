/*
 * Adapts the unified client logic to WCF. Per-call session, callback, identity and scheme are read
 * from the current WCF operation. CreateServiceHost traces startup, then builds a discovery host
 * around this object, keeping it in _serviceHost.
 */
using System.ServiceModel;
using System.Security.Principal;

using Elretra.Discovery.Infrastructure;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Tools.Helpers;

using UnifiedClient = Elretra.PcmoverUnified.Service.UnifiedClient;
using UnifiedState = Elretra.PcmoverUnified.Service.UnifiedState;

namespace Elretra.PcmoverUnified.WcfService
{
    public class UnifiedWcfService : UnifiedClient
    {
        private UnifiedServiceHost _serviceHost;

        /// <summary>
        /// OperationContext.Current is dereferenced without a null check, so this and the callback
        /// property only work while a service operation is running.
        /// </summary>
        public override string CurrentSessionId => OperationContext.Current.SessionId;

        public override IPcmoverUnifiedCallback CurrentUnifiedCallback =>
            OperationContext.Current.GetCallbackChannel<IPcmoverUnifiedCallback>();

        /// <summary>
        /// The null-conditional makes this return null instead of throwing when no security context
        /// is present.
        /// </summary>
        public override IIdentity SecurityPrimaryIdentity => ServiceSecurityContext.Current?.PrimaryIdentity;

        public override WindowsIdentity SecurityWindowsIdentity => ServiceSecurityContext.Current?.WindowsIdentity;

        /// <summary>
        /// This is the URI scheme of the local endpoint the current call arrived on.
        /// </summary>
        public override string CallerScheme => OperationContext.Current?.Channel.LocalAddress.Uri.Scheme;

        public UnifiedWcfService(LlTraceSource ts) 
            : base(new UnifiedState(ts))
        {
        }

        public void OnStart()
        {
            Ts.TraceInformation("PCmover Unified contracts namespace = http://pcmover.example/services/unifiedcontracts/v2.0056");
        }

        public void OnStop()
        {
            Ts.TraceInformation("OnStop");
        }

        public ServiceHost CreateServiceHost()
        {
            OnStart();

            _serviceHost = LlServiceHostWithDiscovery.CreateDiscoveryHost(() =>
            {
                // This service object itself is handed to the host as its singleton instance.
                return new UnifiedServiceHost(this, Ts);
            }, true);

            return _serviceHost;
        }
    }
}
