using System;
using System.Security.Principal;
using System.ServiceModel;
using Elretra.Service.Contracts;

namespace Elretra.Service.Infrastructure
{
    /// <summary>
    /// The controller record as the calling session sees it: it may take control, and only the
    /// controller may use it or give it up.
    /// </summary>
    public class ControlCallbackManager<T> where T : class
    {
        private string _sessionId;

        public ControlCallbackManager(ControlCallbackStateData<T> state)
        {
            State = state;
        }

        public ControlCallbackStateData<T> State { get; }

        /// <summary>
        /// The calling session; by default the session of the current service call.
        /// </summary>
        public virtual string SessionId
        {
            get => _sessionId ?? OperationContext.Current?.SessionId;
            set => _sessionId = value;
        }

        public bool IsController => State.HasController && State.SessionId == SessionId;

        public bool SetController(T callback, IIdentity primaryIdentity, WindowsIdentity windowsIdentity,
            string callerScheme, CallbackState state)
        {
            return State.Set(SessionId, callback, primaryIdentity, windowsIdentity, callerScheme, state);
        }

        public void VerifyControl(string caller)
        {
            if (!IsController)
            {
                throw new UnauthorizedAccessException($"Attempted to call {caller} when not the controller");
            }
        }

        public void StopBeingController()
        {
            if (IsController)
            {
                State.Clear();
            }
        }

        public void ConfigureControlCallbacks(CallbackState state)
        {
            if (IsController)
            {
                State.State = state;
            }
        }
    }
}
