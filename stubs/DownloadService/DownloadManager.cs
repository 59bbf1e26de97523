// Stand-in for the download service's download manager, the object that its program hands to the
// v2.0056 DownloadServiceHost: one controller at a time, monitor and control callbacks as each
// session asks, and DownloadStatusChanged to the monitors whenever the status changes. There is
// nothing to download here: the package list stays empty and processing it completes at once.
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using Elretra.Download.Contracts;
using Elretra.Service.Contracts;
using Elretra.Service.Infrastructure;
using Elretra.Tools.Helpers;

namespace DownloadService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public class DownloadManager : IDownloadControl
    {
        private readonly MonitorCallbackManager<IDownloadMonitorCallback> _monitors;
        private readonly ControlCallbackManager<IDownloadControlCallback> _controller;
        private readonly ObservableCollection<DownloadPackage> _packages = new ObservableCollection<DownloadPackage>();

        public DownloadManager(LlTraceSource ts)
        {
            _monitors = new MonitorCallbackManager<IDownloadMonitorCallback>(ts);
            _controller = new ControlCallbackManager<IDownloadControlCallback>(
                new ControlCallbackStateData<IDownloadControlCallback>(this) { ControllerName = "DownloadController" });
        }

        private static string SessionId => OperationContext.Current.SessionId;

        private static T Callback<T>() where T : class => OperationContext.Current.GetCallbackChannel<T>();

        private void StatusChanged()
        {
            var status = GetDownloadStatus();
            _monitors.Call(cb => cb.DownloadStatusChanged(status), false);
        }

        private void VerifyControl([CallerMemberName] string caller = "") => _controller.VerifyControl(caller);

        public DownloadStatusInfo GetDownloadStatus()
        {
            _controller.State.ValidateControlCallback();
            return new DownloadStatusInfo { State = DownloadState.Idle, HasController = _controller.State.HasController };
        }

        public Version GetDownloadVersion() => typeof(DownloadManager).Assembly.GetName().Version;

        public void ConfigureMonitorCallbacks(CallbackState monitorCallbackState) =>
            _monitors.Configure(monitorCallbackState, SessionId, Callback<IDownloadMonitorCallback>());

        public bool BecomeController(CallbackState controlCallbackState)
        {
            var context = OperationContext.Current;
            if (!_controller.SetController(Callback<IDownloadControlCallback>(), ServiceSecurityContext.Current?.PrimaryIdentity,
                ServiceSecurityContext.Current?.WindowsIdentity, context.Channel.LocalAddress.Uri.Scheme, controlCallbackState))
            {
                return false;
            }

            // The controller goes with its session.
            var sessionId = context.SessionId;
            EventHandler gone = (s, e) => ReleaseController(sessionId);
            context.Channel.Closed += gone;
            context.Channel.Faulted += gone;
            StatusChanged();
            return true;
        }

        private void ReleaseController(string sessionId)
        {
            _monitors.Configure(CallbackState.None, sessionId, null);
            if (_controller.State.SessionId == sessionId)
            {
                _controller.State.Clear();
                StatusChanged();
            }
        }

        public void ConfigureControlCallbacks(CallbackState controlCallbackState) =>
            _controller.ConfigureControlCallbacks(controlCallbackState);

        public void StopBeingController()
        {
            if (_controller.IsController)
            {
                _controller.StopBeingController();
                StatusChanged();
            }
        }

        public void CancelPackage(string Id)
        {
            VerifyControl();
            foreach (var package in _packages)
            {
                if (package.Name == Id)
                {
                    _packages.Remove(package);
                    return;
                }
            }
        }

        public ObservableCollection<DownloadPackage> GetDownloadPackages()
        {
            VerifyControl();
            return _packages;
        }

        public void PerformPendingReboot()
        {
            VerifyControl();
        }

        public void ProcessAll()
        {
            VerifyControl();
            _controller.State.CallControlCallback(cb => cb.DownloadCompleted(false));
        }

        public void SetDataFile(string DataFile)
        {
            VerifyControl();
        }

        public void UpdateRunKey(string ValueName, string Value, bool Remove)
        {
            VerifyControl();
        }
    }
}
