using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using Elretra.Pcmover.ClientEngine;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Popups;
using ClientEngineModule.Infrastructure.Properties;

namespace ClientEngineModule.Infrastructure
{
    /// <summary>
    /// What the engine calls back on a live engine's channel: its state and activities go to the
    /// live engine, and its prompts are answered through the live engine's messages and disk space
    /// rule; the prompts of screens that this wizard does not have get their default answer.
    /// </summary>
    public class PcmoverEngineCallback<ControlClient> : IPcmoverControlCallback where ControlClient : IPcmoverControl, ICommunicationObject
    {
        private readonly PcmoverEngineLive<ControlClient> _engine;

        public PcmoverEngineCallback(PcmoverEngineLive<ControlClient> engine)
        {
            _engine = engine;
        }

        /// <summary>
        /// Work that calls the engine leaves the callback's thread, which the channel needs free.
        /// </summary>
        private void Post(Func<Task<int>> answer, int replyHandle) =>
            Task.Run(async () =>
            {
                // The prompt is answered on a worker thread, because work that calls the engine
                // cannot run on the callback's thread. The reply is sent only after the answer is
                // complete.
                int reply = await answer();
                // The reply carries the engine's handle, so it settles the prompt that the engine
                // is waiting on.
                _engine.CatchCommEx(() => _engine.ControlInterface.SendCallbackReply(replyHandle, reply), nameof(Post));
            });

        /// <summary>
        /// Fixed answers take the same path as shown prompts, so every reply leaves from a worker
        /// thread.
        /// </summary>
        private void Reply(int replyHandle, int reply) => Post(() => Task.FromResult(reply), replyHandle);

        /// <summary>
        /// Nothing is shown until Post runs the returned function. Each run opens a new modal box,
        /// and the box's result becomes the reply.
        /// </summary>
        private Func<Task<int>> Show(string msg, uint nType, uint nIDHelp, int nDefault) => () =>
            new WPFMessageBox(_engine.Container, _engine.EventAggregator, msg, "PCmover", nType, nIDHelp, nDefault, null, true, null, null).DoModalAsync();

        public void PcmoverStatusChanged(PcmoverStatusInfo statusInfo) => _engine.NewPcmoverState(statusInfo.State);

        public void ActivityChanged(ActivityInfo activityInfo, MonitorChangeType change)
        {
            // Only changes are passed on; this wizard drops added and removed activities here.
            if (change == MonitorChangeType.Changed)
                Task.Run(() => _engine.CatchCommEx(() => _engine.ActivityClients.OnActivityInfoChanged(activityInfo), nameof(ActivityChanged)));
        }

        public void ActivityProgress(ActivityInfo activityInfo, ProgressInfo progressInfo) =>
            Task.Run(() => _engine.ActivityClients.OnProgress(activityInfo, progressInfo));

        public void OnConnectionEvent(int connectionActivityHandle, ConnectionInfo connectionInfo, ConnectionEvent connectionEvent)
        {
            ConnectionActivityClient client;
            // The search holds the collection's lock. The client's handler runs after the lock is
            // released.
            lock (_engine.ActivityClients)
                client = _engine.ActivityClients.Find(c => c.Handle == connectionActivityHandle) as ConnectionActivityClient;
            // The event is dropped when no client has the handle or the client is not a connection
            // client.
            client?.OnConnectionEvent(connectionInfo, connectionEvent);
        }

        /// <summary>
        /// This wizard has no use for these notifications, so they are ignored.
        /// </summary>
        public void MachineChanged(MachineData machineData, MonitorChangeType change) { }
        public void PublicPropertyChanged(string key, string value) { }
        public void TaskChanged(PcmTaskData taskData, MonitorChangeType change) { }
        public void TransferMethodChanged(TransferMethodData transferMethodData, MonitorChangeType change) { }
        public void OnDiscoveredMachine(int discoveryActivityHandle, ConnectableMachine machine) { }
        public void OnSetDirection(ConnectableMachine machine) { }

        /// <summary>
        /// The transfer goes on (1) only when every drive has the space it needs.
        /// </summary>
        public void UiCheckDiskSpace(int replyHandle, ActivityInfo activityInfo, List<DriveSpaceRequired> requiredList) =>
            Post(() => Task.FromResult(_engine.DetermineInsufficientDiskSpace(requiredList).Any() ? 0 : 1), replyHandle);

        public void UiEarlierVersion(int replyHandle, ActivityInfo activityInfo, WindowsVersionData srcWindowsVersion, WindowsVersionData destWindowsVersion) =>
            Post(async () => await _engine.DisplayEarlierVersionMessageAsync(Resources.EarlierVersion, srcWindowsVersion, destWindowsVersion) == MessageBoxResult.Yes ? 1 : 0, replyHandle);

        public void UiMessageBox(int replyHandle, string msg, uint nType, uint nIDHelp, int nDefault) =>
            Post(Show(msg, nType, nIDHelp, nDefault), replyHandle);

        public void UiDisplayUiccMessage(int replyHandle, UiCallbackCode code, string msg, uint nType, uint nIDHelp, int nDefault) =>
            Post(Show(_engine.LookupMessage(code, null, msg), nType, nIDHelp, nDefault), replyHandle);

        public void UiDisplayUiccMessage1Param(int replyHandle, UiCallbackCode code, string param, string msg, uint nType, uint nIDHelp, int nDefault) =>
            Post(Show(_engine.LookupMessage(code, param, msg), nType, nIDHelp, nDefault), replyHandle);

        public void UiDisplayUiccMessageAndUrl(int replyHandle, UiCallbackCode code, string url, string msg, uint nType, uint nIDHelp, int nDefault) =>
            Post(Show(msg, nType, nIDHelp, nDefault), replyHandle);

        /// <summary>
        /// These prompts belong to screens this wizard does not have, so each gets its default
        /// answer of 0.
        /// </summary>
        public void UiAssignMissingPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, UserDetail detail) => Reply(replyHandle, 0);
        public void UiAuthorizationError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, ValidationResult validationResult) => Reply(replyHandle, 0);
        public void UiConfirmUserMatches(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, bool bShowUsersOnly) => Reply(replyHandle, 0);
        public void UiDisplayDriveMap(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle) => Reply(replyHandle, 0);
        public void UiDisplayAppSelection(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle) => Reply(replyHandle, 0);
        public void UiDisplaySaveLoadException(int replyHandle, UiExceptionType uxt, int cause, int errorCode, string strFileName, bool bSaving, bool bNetwork, string msg) => Reply(replyHandle, 0);
        /// <summary>
        /// Here the default answer is 1 rather than 0.
        /// </summary>
        public void UiDisplaySpanNotification(int replyHandle, UiCallbackCode code, string fileName, string msg, bool showCheckbox) => Reply(replyHandle, 1);
        public void UiDisplayWrongEditionError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, PcmoverEdition otherEdition, PcmoverEdition myEdition, string msg) => Reply(replyHandle, 0);
        public void UiPromptForProxyAuth(int replyHandle, string proxy) => Reply(replyHandle, 0);
        public void UiPromptForVanPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle) => Reply(replyHandle, 0);
        public void UiWrongMachine(int replyHandle, ActivityInfo activityInfo, string loadedMachineNetName) => Reply(replyHandle, 0);
    }
}
