using System.Collections.Generic;
using Elretra.Download.Contracts;
using Elretra.Pcmover.ClientEngine;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using Prism.Events;
using TransferManager.Infrastructure.PcmServiceEvents;

namespace TransferManager.PcmMonitors.Computers
{
    /// <summary>
    /// Passes what an engine reports to its monitors on as events of the given aggregator.
    /// </summary>
    public class PcmoverMonitorCallback : IPcmoverMonitorCallback
    {
        protected IEventAggregator EventAggregator { get; }

        protected LlTraceSource Ts { get; }

        public PcmoverMonitorCallback(IEventAggregator eventAggregator, LlTraceSource ts)
        {
            EventAggregator = eventAggregator;
            Ts = ts;
        }

        /// <summary>
        /// Prism's Publish runs subscribers with the default thread option on this call's thread,
        /// so the engine's callback thread runs them.
        /// </summary>
        public void ActivityChanged(ActivityInfo activityInfo, MonitorChangeType change) =>
            EventAggregator.GetEvent<MonitorActivityChanged>().Publish(new DataChangeInfo<ActivityInfo>(activityInfo, change));

        public void ActivityProgress(ActivityInfo activityInfo, ProgressInfo progressInfo) =>
            EventAggregator.GetEvent<MonitorProgress>().Publish(new ActivityProgressInfo(activityInfo, progressInfo));

        public void MachineChanged(MachineData machineData, MonitorChangeType change) =>
            EventAggregator.GetEvent<MonitorMachineChanged>().Publish(new DataChangeInfo<MachineData>(machineData, change));

        public void PcmoverStatusChanged(PcmoverStatusInfo statusInfo) =>
            EventAggregator.GetEvent<PcmoverMonitorUpdateStatusInfo>().Publish(statusInfo);

        /// <summary>
        /// A null value is passed on as it is; PcmMonitor takes it to mean the key is gone.
        /// </summary>
        public void PublicPropertyChanged(string key, string value) =>
            EventAggregator.GetEvent<MonitorPublicPropertyChanged>().Publish(new KeyValuePair<string, string>(key, value));

        public void TaskChanged(PcmTaskData taskData, MonitorChangeType change) =>
            EventAggregator.GetEvent<MonitorTaskChanged>().Publish(new DataChangeInfo<PcmTaskData>(taskData, change));

        public void TransferMethodChanged(TransferMethodData transferMethodData, MonitorChangeType change) =>
            EventAggregator.GetEvent<MonitorTransferMethodChanged>().Publish(new DataChangeInfo<TransferMethodData>(transferMethodData, change));
    }

    /// <summary>
    /// Passes the download service's status on as an event of the given aggregator.
    /// </summary>
    public class DownloadMonitorCallback : IDownloadMonitorCallback
    {
        private readonly IEventAggregator _eventAggregator;

        public DownloadMonitorCallback(IEventAggregator eventAggregator, LlTraceSource ts)
        {
            _eventAggregator = eventAggregator;
        }

        public void DownloadStatusChanged(DownloadStatusInfo statusInfo) =>
            _eventAggregator.GetEvent<DownloadMonitorUpdateStatusInfo>().Publish(statusInfo);
    }

    /// <summary>
    /// The callback of a console's control connection: it passes the engine's news on as events,
    /// and answers each prompt with its default, as nobody at the console is asked.
    /// </summary>
    public class PcmoverControlCallback : PcmoverMonitorCallback, IPcmoverControlCallback
    {
        private readonly IPcmoverClientEngine _engine;

        public PcmoverControlCallback(IPcmoverClientEngine engine, IEventAggregator eventAggregator, LlTraceSource ts) : base(eventAggregator, ts)
        {
            _engine = engine;
        }

        /// <summary>
        /// CallerMemberName makes the prompt the name of the Ui method that called, so the trace
        /// shows which prompt got which answer.
        /// </summary>
        private void Reply(int replyHandle, int reply, [System.Runtime.CompilerServices.CallerMemberName] string prompt = "")
        {
            Ts.TraceCaller($"{replyHandle} answered {reply}", prompt);
            // With no control interface the answer is traced but never sent, and the engine's
            // prompt stays unanswered.
            _engine.ControlInterface?.SendCallbackReply(replyHandle, reply);
        }

        /// <summary>
        /// Discovery and a set direction publish the same event, so subscribers can't tell them
        /// apart.
        /// </summary>
        public void OnDiscoveredMachine(int discoveryActivityHandle, ConnectableMachine machine) =>
            EventAggregator.GetEvent<ConnectableMachineStatusEvent>().Publish(machine);

        /// <summary>
        /// The console makes no connection activities, so it has none to follow.
        /// </summary>
        public void OnConnectionEvent(int connectionActivityHandle, ConnectionInfo connectionInfo, ConnectionEvent connectionEvent)
        {
        }

        public void OnSetDirection(ConnectableMachine machine) =>
            EventAggregator.GetEvent<ConnectableMachineStatusEvent>().Publish(machine);

        /// <summary>
        /// The fixed answers 0 and 1 below are passed to the engine as they stand; nothing here
        /// checks what they mean.
        /// </summary>
        public void UiAssignMissingPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, UserDetail detail) => Reply(replyHandle, 0);

        public void UiAuthorizationError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, ValidationResult validationResult) => Reply(replyHandle, 0);

        public void UiCheckDiskSpace(int replyHandle, ActivityInfo activityInfo, List<DriveSpaceRequired> requiredList) => Reply(replyHandle, 1);

        public void UiConfirmUserMatches(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, bool bShowUsersOnly) => Reply(replyHandle, 0);

        public void UiDisplayDriveMap(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle) => Reply(replyHandle, 0);

        public void UiDisplayAppSelection(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle) => Reply(replyHandle, 0);

        public void UiDisplaySaveLoadException(int replyHandle, UiExceptionType uxt, int cause, int errorCode, string strFileName, bool bSaving, bool bNetwork, string msg) => Reply(replyHandle, 0);

        public void UiDisplaySpanNotification(int replyHandle, UiCallbackCode code, string fileName, string msg, bool showCheckbox) => Reply(replyHandle, 1);

        /// <summary>
        /// Answers with the default the engine sent along, so the engine's own choice stands.
        /// </summary>
        public void UiDisplayUiccMessage(int replyHandle, UiCallbackCode code, string msg, uint nType, uint nIDHelp, int nDefault) => Reply(replyHandle, nDefault);

        public void UiDisplayUiccMessage1Param(int replyHandle, UiCallbackCode code, string param, string msg, uint nType, uint nIDHelp, int nDefault) => Reply(replyHandle, nDefault);

        public void UiDisplayUiccMessageAndUrl(int replyHandle, UiCallbackCode code, string url, string msg, uint nType, uint nIDHelp, int nDefault) => Reply(replyHandle, nDefault);

        public void UiDisplayWrongEditionError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, PcmoverEdition otherEdition, PcmoverEdition myEdition, string msg) => Reply(replyHandle, 0);

        public void UiEarlierVersion(int replyHandle, ActivityInfo activityInfo, WindowsVersionData srcWindowsVersion, WindowsVersionData destWindowsVersion) => Reply(replyHandle, 0);

        public void UiMessageBox(int replyHandle, string msg, uint nType, uint nIDHelp, int nDefault) => Reply(replyHandle, nDefault);

        public void UiPromptForProxyAuth(int replyHandle, string proxy) => Reply(replyHandle, 0);

        public void UiPromptForVanPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle) => Reply(replyHandle, 0);

        public void UiWrongMachine(int replyHandle, ActivityInfo activityInfo, string loadedMachineNetName) => Reply(replyHandle, 0);
    }
}
