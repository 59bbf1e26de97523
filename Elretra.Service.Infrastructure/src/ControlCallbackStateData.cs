using System;
using System.Security.Principal;
using Elretra.Service.Contracts;

namespace Elretra.Service.Infrastructure
{
    /// <summary>
    /// Who controls a service: the controller's session, callback, identities and the state of
    /// its control callbacks. A callback that fails is marked, and the next validation releases
    /// the controller.
    /// </summary>
    public class ControlCallbackStateData<T> where T : class
    {
        private readonly object _lock;
        private bool _callbackFailed;

        /// <param name="owner">The object that shares this record; it serves as its lock.</param>
        public ControlCallbackStateData(object owner)
        {
            _lock = owner;
        }

        public string ControllerName { get; set; }

        public string SessionId { get; private set; }
        public T Callback { get; private set; }
        public CallbackState State { get; set; }
        public IIdentity PrimaryIdentity { get; private set; }
        public WindowsIdentity WindowsIdentity { get; private set; }
        public string CallerScheme { get; private set; }

        public bool HasController => SessionId != null;

        /// <summary>
        /// Takes control for the session unless another session holds it.
        /// </summary>
        public bool Set(string sessionId, T callback, IIdentity primaryIdentity, WindowsIdentity windowsIdentity,
            string callerScheme, CallbackState state)
        {
            lock (_lock)
            {
                if (SessionId != null && SessionId != sessionId)
                {
                    return false;
                }

                SessionId = sessionId;
                Callback = callback;
                PrimaryIdentity = primaryIdentity;
                WindowsIdentity = windowsIdentity;
                CallerScheme = callerScheme;
                State = state;
                _callbackFailed = false;
                return true;
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                SessionId = null;
                Callback = null;
                PrimaryIdentity = null;
                WindowsIdentity = null;
                CallerScheme = null;
                State = CallbackState.None;
                _callbackFailed = false;
            }
        }

        /// <summary>
        /// Calls the controller when it enabled its control callbacks.
        /// </summary>
        public void CallControlCallback(Action<T> action)
        {
            T callback;
            lock (_lock)
            {
                callback = State == CallbackState.Enable && !_callbackFailed ? Callback : null;
            }

            if (callback == null)
            {
                return;
            }

            try
            {
                action(callback);
            }
            catch (Exception)
            {
                _callbackFailed = true;
            }
        }

        /// <summary>
        /// False, and the controller released, when its callback failed.
        /// </summary>
        public bool ValidateControlCallback()
        {
            if (!_callbackFailed)
            {
                return true;
            }

            Clear();
            return false;
        }
    }
}
