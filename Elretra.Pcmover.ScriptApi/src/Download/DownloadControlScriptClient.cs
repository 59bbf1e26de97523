using System;
using System.Collections.ObjectModel;
using Elretra.Download.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;

namespace Elretra.Pcmover.ScriptApi.Download
{
    /// <summary>
    /// The download service's contracts over a script channel: each call runs on the download
    /// object of the target's Download.cscs, and its notifications come back as event lines.
    /// </summary>
    public class DownloadControlScriptClient : ScriptClientBase, IDownloadControl
    {
        /// <summary>
        /// Must match the name of the download object in the target's Download.cscs, because every
        /// call below is addressed to it.
        /// </summary>
        private const string ScriptObject = "iDownload";
        private readonly IDownloadMonitorCallback _monitorCallback;
        private readonly IDownloadControlCallback _controlCallback;

        /// <summary>
        /// Builds its own channel from the URI and passes ownsChannel true. The overload below
        /// takes a channel from the caller and passes false.
        /// </summary>
        public DownloadControlScriptClient(Uri uri, IDownloadMonitorCallback monitorCallback,
            IDownloadControlCallback controlCallback, LlTraceSource ts)
            : this(ScriptChannelBase.Create(uri, ts), uri, monitorCallback, controlCallback, ts, true)
        {
        }

        public DownloadControlScriptClient(ScriptChannelBase channelBase, Uri uri, IDownloadMonitorCallback monitorCallback,
            IDownloadControlCallback controlCallback, LlTraceSource ts)
            : this(channelBase, uri, monitorCallback, controlCallback, ts, false)
        {
        }

        private DownloadControlScriptClient(ScriptChannelBase channelBase, Uri uri, IDownloadMonitorCallback monitorCallback,
            IDownloadControlCallback controlCallback, LlTraceSource ts, bool ownsChannel)
            : base(channelBase, uri, ts, ownsChannel)
        {
            // Either callback may be null. Because of the null-conditional calls, the matching
            // events are then dropped without their fields being parsed.
            _monitorCallback = monitorCallback;
            _controlCallback = controlCallback;
        }

        /// <summary>
        /// Connects the target's script to the download service there, then follows its events.
        /// </summary>
        protected override void FinishOpen() => ConnectTargetScript("Download", "the download service");

        /// <summary>
        /// The event lines that the target's download object writes for its callbacks.
        /// </summary>
        protected override void ProcessEvent(string eventName, string eventData)
        {
            // An empty payload splits into one empty field, not zero fields.
            var f = eventData.Split(',');
            // Case labels are nameof of the callback members, so the event name on the wire is the
            // callback method's name. Renaming a callback member changes which line it handles.
            switch (eventName)
            {
                case nameof(IDownloadMonitorCallback.DownloadStatusChanged):
                    _monitorCallback?.DownloadStatusChanged(new DownloadStatusInfo
                    {
                        State = ScriptResultToEnum<DownloadState>(f[0]), HasController = bool.Parse(f[1])
                    });
                    break;
                case nameof(IDownloadControlCallback.DisplayDownloadError):
                    // Splitting empty data gives one empty string, so empty data is mapped to an
                    // empty list here. Messages are separated by commas, so a single message
                    // cannot contain a comma.
                    _controlCallback?.DisplayDownloadError(eventData.Length == 0 ? new string[0] : f);
                    break;
                case nameof(IDownloadControlCallback.DownloadCompleted):
                    _controlCallback?.DownloadCompleted(bool.Parse(f[0]));
                    break;
                case nameof(IDownloadControlCallback.PackageUpdated):
                    // The whole payload, commas included, becomes the package name. No other
                    // package field is set.
                    _controlCallback?.PackageUpdated(new DownloadPackage { Name = eventData });
                    break;
                case nameof(IDownloadControlCallback.TimeToReboot):
                    _controlCallback?.TimeToReboot();
                    break;
                default:
                    // Unknown events are logged at verbose level and ignored, so a script that
                    // sends extra events does not break this client.
                    Ts.TraceVerbose("Event not supported: " + eventName);
                    break;
            }
        }

        /// <summary>
        /// Script method names come from nameof, so they must match the interface member names.
        /// Arguments are passed by position.
        /// </summary>
        public bool BecomeController(CallbackState controlCallbackState) => Call<bool>(ScriptObject, nameof(BecomeController), controlCallbackState);
        public void ConfigureControlCallbacks(CallbackState controlCallbackState) => Call(ScriptObject, nameof(ConfigureControlCallbacks), controlCallbackState);
        public void StopBeingController() => Call(ScriptObject, nameof(StopBeingController));
        public void CancelPackage(string Id) => Call(ScriptObject, nameof(CancelPackage), Id);
        public ObservableCollection<DownloadPackage> GetDownloadPackages() => Call<ObservableCollection<DownloadPackage>>(ScriptObject, nameof(GetDownloadPackages));
        public void PerformPendingReboot() => Call(ScriptObject, nameof(PerformPendingReboot));
        public void ProcessAll() => Call(ScriptObject, nameof(ProcessAll));
        public void SetDataFile(string DataFile) => Call(ScriptObject, nameof(SetDataFile), DataFile);
        public void UpdateRunKey(string ValueName, string Value, bool Remove) => Call(ScriptObject, nameof(UpdateRunKey), ValueName, Value, Remove);
        public void ConfigureMonitorCallbacks(CallbackState monitorCallbackState) => Call(ScriptObject, nameof(ConfigureMonitorCallbacks), monitorCallbackState);
        public DownloadStatusInfo GetDownloadStatus() => Call<DownloadStatusInfo>(ScriptObject, nameof(GetDownloadStatus));
        public Version GetDownloadVersion() => Call<Version>(ScriptObject, nameof(GetDownloadVersion));
    }
}
