using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Elretra.Pcmover.Contracts;
using Xunit;

namespace Elretra.Tests
{
    /// <summary>
    /// Records what the engine tells its controller or monitor.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
    public class EngineCallback : IPcmoverControlCallback
    {
        /// <summary>
        /// Every callback lands in one queue, and WaitFor discards the events it skips. Waits must
        /// therefore follow the order in which events arrive.
        /// </summary>
        private readonly BlockingCollection<object> _events = new BlockingCollection<object>();

        /// <summary>
        /// The first event of type T that matches, skipping those before it.
        /// </summary>
        public T WaitFor<T>(Func<T, bool> match)
        {
            // Each take waits up to 10 s. The limit restarts on every event, so a wait can last
            // longer while unmatched events keep coming.
            while (_events.TryTake(out var e, TimeSpan.FromSeconds(10)))
            {
                if (e is T t && match(t))
                    return t;
            }

            throw new TimeoutException("No such event: " + typeof(T).Name);
        }

        /// <summary>
        /// Only ActivityChanged keeps its change kind, stored as a tuple so waiters can match on
        /// Created and similar. The other callbacks drop their change argument.
        /// </summary>
        public void ActivityChanged(ActivityInfo activityInfo, MonitorChangeType change) => _events.Add(Tuple.Create(activityInfo, change));
        public void ActivityProgress(ActivityInfo activityInfo, ProgressInfo progressInfo) => _events.Add(progressInfo);
        public void MachineChanged(MachineData machineData, MonitorChangeType change) => _events.Add(machineData);
        public void PcmoverStatusChanged(PcmoverStatusInfo statusInfo) => _events.Add(statusInfo);
        public void PublicPropertyChanged(string key, string value) => _events.Add(new KeyValuePair<string, string>(key, value));
        public void TaskChanged(PcmTaskData taskData, MonitorChangeType change) => _events.Add(taskData);
        public void TransferMethodChanged(TransferMethodData transferMethodData, MonitorChangeType change) => _events.Add(transferMethodData);
        public void OnDiscoveredMachine(int discoveryActivityHandle, ConnectableMachine machine) => _events.Add(machine);
        public void OnSetDirection(ConnectableMachine machine) => _events.Add(machine);
        public void OnConnectionEvent(int connectionActivityHandle, ConnectionInfo connectionInfo, ConnectionEvent connectionEvent) => _events.Add(connectionInfo);
        /// <summary>
        /// Each Ui callback queues only its reply handle as an int. WaitFor&lt;int&gt; therefore
        /// returns the next prompt of any kind, and the test answers it with SendCallbackReply.
        /// </summary>
        public void UiAssignMissingPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, UserDetail detail) => _events.Add(replyHandle);
        public void UiAuthorizationError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, ValidationResult validationResult) => _events.Add(replyHandle);
        public void UiCheckDiskSpace(int replyHandle, ActivityInfo activityInfo, List<DriveSpaceRequired> requiredList) => _events.Add(replyHandle);
        public void UiConfirmUserMatches(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, bool bShowUsersOnly) => _events.Add(replyHandle);
        public void UiDisplayDriveMap(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle) => _events.Add(replyHandle);
        public void UiDisplayAppSelection(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle) => _events.Add(replyHandle);
        public void UiDisplaySaveLoadException(int replyHandle, UiExceptionType uxt, int cause, int errorCode, string strFileName, bool bSaving, bool bNetwork, string msg) => _events.Add(replyHandle);
        public void UiDisplaySpanNotification(int replyHandle, UiCallbackCode code, string fileName, string msg, bool showCheckbox) => _events.Add(replyHandle);
        public void UiDisplayUiccMessage(int replyHandle, UiCallbackCode code, string msg, uint nType, uint nIDHelp, int nDefault) => _events.Add(replyHandle);
        public void UiDisplayUiccMessage1Param(int replyHandle, UiCallbackCode code, string param, string msg, uint nType, uint nIDHelp, int nDefault) => _events.Add(replyHandle);
        public void UiDisplayUiccMessageAndUrl(int replyHandle, UiCallbackCode code, string url, string msg, uint nType, uint nIDHelp, int nDefault) => _events.Add(replyHandle);
        public void UiDisplayWrongEditionError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, PcmoverEdition otherEdition, PcmoverEdition myEdition, string msg) => _events.Add(replyHandle);
        public void UiEarlierVersion(int replyHandle, ActivityInfo activityInfo, WindowsVersionData srcWindowsVersion, WindowsVersionData destWindowsVersion) => _events.Add(replyHandle);
        public void UiMessageBox(int replyHandle, string msg, uint nType, uint nIDHelp, int nDefault) => _events.Add(replyHandle);
        public void UiPromptForProxyAuth(int replyHandle, string proxy) => _events.Add(replyHandle);
        public void UiPromptForVanPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle) => _events.Add(replyHandle);
        public void UiWrongMachine(int replyHandle, ActivityInfo activityInfo, string loadedMachineNetName) => _events.Add(replyHandle);
    }

    /// <summary>
    /// A stand-in program (PcmoverEngine.exe, DownloadService.exe) run under Mono beside the
    /// tests, until disposed.
    /// </summary>
    public static class Wait
    {
        /// <summary>
        /// Asserts that the condition comes true within the seconds given.
        /// </summary>
        public static void Until(Func<bool> condition, string what, int seconds)
        {
            // Tries seconds * 10 times, 100 ms apart; for example, 5 seconds gives 50 tries. The
            // final check reports the message if the condition never came true.
            for (var i = 0; i < seconds * 10 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition(), what);
        }
    }

    public class StandInProcess : IDisposable
    {
        private readonly Process _process;

        public StandInProcess(string exe, int port)
        {
            var path = Path.Combine(Path.GetDirectoryName(typeof(StandInProcess).Assembly.Location), exe);
            // Standard error is redirected and read continuously, with the lines discarded, so a
            // full pipe cannot stall the child.
            _process = Process.Start(new ProcessStartInfo("mono", $"\"{path}\"") { UseShellExecute = false, RedirectStandardError = true });
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginErrorReadLine();
            // Up to 100 connection attempts, 100 ms apart, which is about 10 s. A successful
            // connection is closed at once, since only an open port matters.
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("localhost", port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }

            // The process is killed before throwing, because a using block never disposes an
            // object whose constructor threw.
            Dispose();
            throw new TimeoutException(exe + " does not listen on " + port);
        }

        public void Dispose()
        {
            _process.Kill();
            // Waiting for exit means the process has ended before the next test starts another on
            // the same port.
            _process.WaitForExit();
        }
    }
}
