/*
 * Ties a ControlCallbackManager for IPcmoverUnifiedCallback to a UnifiedClient, reading the
 * session id and the would-be controller's callback, identities and scheme from that client at the
 * moment of each call.
 */
using System.ServiceModel;
using System.ServiceModel.Security;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Service.Contracts;
using Elretra.Service.Infrastructure;

namespace Elretra.PcmoverUnified.Service
{
	public class UnifiedControlCallbackManager : ControlCallbackManager<IPcmoverUnifiedCallback>
    {
        private readonly UnifiedClient _manager;
        public override string SessionId
        {
            get { return _manager.CurrentSessionId; }
            // Assignments are ignored; the value always comes from the client.
            set { }
        }

		public UnifiedControlCallbackManager(UnifiedClient manager, ControlCallbackStateData<IPcmoverUnifiedCallback> state)
            : base(state)
        {
            _manager = manager;
        }

		/// <summary>
		/// Returns SetController's result unchanged.
		/// </summary>
		public bool BecomeController(CallbackState controlCallbackState)
		{
            return SetController(_manager.CurrentUnifiedCallback, _manager.SecurityPrimaryIdentity, _manager.SecurityWindowsIdentity, _manager.CallerScheme, controlCallbackState);
		}
    }
}
