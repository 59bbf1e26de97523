/*
 * Drives the controlling side of a PCmover transfer through a control interface. It connects with
 * a private event aggregator whose events feed the activity, progress and machine-status handlers.
 * It then becomes controller, initializes the engine and starts app inventory, discovery and
 * listen activities on this machine. When resuming, each activity is looked up in the saved
 * service data and resumed instead of created. StartInitialOldMachineActivities needs ThisMachine,
 * which InitializePcmover sets. A reverse connection keeps one transfer-method handle that
 * OnMachineStatus deletes and clears once the matching machine reaches a final status.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Elretra.Pcmover.ClientEngine;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using PCmover.Infrastructure;
using PCmover.Infrastructure.EngineEvents;
using Prism.Events;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.PcmServiceEvents;
using TransferManager.PcmMonitors.Computers;

namespace TransferManager.ControlTransfer.ViewModels
{
    public class ClientEngine : PcmMonitorClientEngine
    {
        public string TransferId { get; set; }
        /// <summary>
        /// Handle of the transfer method created by AttemptReverseConnection; 0 means none is held.
        /// </summary>
        private int _transferMethodHandle;
        /// <summary>
        /// Kept between calls, so StartDiscovery creates discovery transfer methods only while this
        /// is still null.
        /// </summary>
        private System.Collections.Generic.IEnumerable<int> _discoveryTransferMethodHandles;
        private System.Collections.Generic.IEnumerable<int> _listenTransferMethodHandles;

        public ClientEngine(PcmMonitor mon, LlTraceSource ts)
            : base(mon, ts)
        {
        }

        public Task<ConnectToPcmoverResultInfo> ConnectToControlAsync()
        {
            // The aggregator is created here and handed only to the callback below; all three
            // handlers run on a background thread.
            IEventAggregator eventAggregator = new EventAggregator();
            eventAggregator.GetEvent<MonitorActivityChanged>()
                .Subscribe(OnActivityChanged, ThreadOption.BackgroundThread);
            eventAggregator.GetEvent<MonitorProgress>().Subscribe(OnProgress, ThreadOption.BackgroundThread);
            eventAggregator.GetEvent<ConnectableMachineStatusEvent>().Subscribe(OnMachineStatus, ThreadOption.BackgroundThread);
            var callback = new PcmoverControlCallback(this, eventAggregator, Ts);
            return ConnectToControlAsync(callback);
          
        }

        private void OnMachineStatus(ConnectableMachine machine)
        {
            if (machine == null)
            {
                return;
            }

            // Status events for any machine not tied to the current reverse-connection handle are
            // ignored.
            if (machine.TransferMethodHandle != _transferMethodHandle)
            {
                return;
            }

            Ts.TraceInformation($"ClientEngine.OnMachineStatus: {machine.Status} for {machine.NetName}");

            switch (machine.Status)
            {
                // Final outcomes release the transfer method and reset the field, so a later
                // AttemptReverseConnection starts from no handle.
                case DiscoveredMachineStatus.Accepted:
                case DiscoveredMachineStatus.Denied:
                case DiscoveredMachineStatus.Rejected:
                case DiscoveredMachineStatus.TimedOut:
                case DiscoveredMachineStatus.Failed:
                    ControlInterface.DeleteTransferMethod(_transferMethodHandle);
                    _transferMethodHandle = 0;
                    break;
                // Deleted only clears the field; the method itself is deleted just for the old
                // machine. For example, after AttemptReverseConnection with bSetDirection, IsOld
                // is false, so Deleted deletes nothing.
                case DiscoveredMachineStatus.Deleted:
                    _transferMethodHandle = 0;
                    if (machine.IsOld)
                    {
                        ControlInterface.DeleteTransferMethod(machine.TransferMethodHandle);
                    }
                    break;
            }
        }

        public bool InitializePcmover(PcmoverEdition edition, PolicyInfo policyInfo, out string errorMessage)
        {
            // Empty on success; each failure path sets it, with InitPcmover setting its own
            // message through the out parameter.
            errorMessage = string.Empty;
            try
            {
                Ts.TraceCaller("BecomeController", nameof(InitializePcmover));
                if (!(BecomeController()))
                {
                    errorMessage = "Cannot become controller";
                    return false;
                }

                Ts.TraceCaller("InitPcmover", nameof(InitializePcmover));
                if (!InitPcmover(edition, policyInfo, out errorMessage))
                {
                    return false;
                }

                Ts.TraceCaller("GetThisMachine", nameof(InitializePcmover));
                // On resume the machine comes from the saved transfer state instead of a fresh
                // control-interface query.
                if (IsResuming)
                {
                    ThisMachine = ((PcmoverTransferState)ServiceData).ThisMachine;
                }
                else
                {
                    ThisMachine = ControlInterface.GetThisMachine();
                }

                return true;
            }
            catch (Exception ex)
            {
                Ts.TraceException(ex, nameof(InitializePcmover));
                // Any exception becomes a false result carrying the exception's message.
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Runs app inventory, discovery and listen in that order and stops at the first failure;
        /// IsResuming is cleared only after all three succeed, so a retry still takes the resume
        /// paths.
        /// </summary>
        internal bool StartInitialOldMachineActivities()
        {
            Ts.TraceCaller("StartAppInventory", nameof(StartInitialOldMachineActivities));
            if (!StartAppInventory())
            {
                return false;
            }

            Ts.TraceCaller("StartDiscovery", nameof(StartInitialOldMachineActivities));
            if (!StartDiscovery())
            {
                return false;
            }

            Ts.TraceCaller("StartListen", nameof(StartInitialOldMachineActivities));
            if (!StartListen(null))
            {
                return false;
            }
            IsResuming = false;
            return true;
        }

        private bool StartAppInventory()
        {
            var client = new ActivityClient(this);
            if (IsResuming)
            {
                //confirm app inventory activity is started, otherwise create it.
                var info = ((PcmoverServiceAnalysis)ServiceData).GetMachineActivity(ActivityType.CollectAppInventory,
                    ThisMachine.Handle);
                if (info != null)
                {
                    // If no saved activity exists or reconfiguring it fails, control falls through
                    // to creating a new activity.
                    if (ControlInterface.ConfigureAppInventoryActivity(info.Handle, AppInventoryAmount.Complete))
                    {
                        client.Resume(ActivityType.CollectAppInventory, info);
                        return true;
                    }
                }
            }

            client.Start(ControlInterface.CreateAppInventoryActivity(ThisMachine.Handle, AppInventoryAmount.Complete));

            // Success means Start left the client with a non-zero activity handle.
            return client.Handle != 0;
        }

        private bool StartDiscovery()
        {
            var client = new ActivityClient(this);
            if (IsResuming)
            {
                var info = ((PcmoverServiceAnalysis)ServiceData).GetActivity(ActivityType.Discovery);
                if (info != null)
                {
                    // Handles are read from the running activity, so they are not created again
                    // later.
                    _discoveryTransferMethodHandles = ControlInterface.GetActivityTransferMethodHandles(info.Handle);
                    client.Resume(ActivityType.Discovery, info);
                    return true;
                }
            }

            if (_discoveryTransferMethodHandles == null)
            {
                var methodTypes = ControlInterface.GetDiscoveryTransferMethods();
                _discoveryTransferMethodHandles = CreateTransferMethods(methodTypes, null);
                // A null or empty result from CreateTransferMethods fails discovery before any
                // activity is created.
                if (_discoveryTransferMethodHandles == null || !_discoveryTransferMethodHandles.Any())
                {
                    Ts?.TraceCaller("Cannot create Discovery transfer methods", nameof(StartDiscovery));
                    return false;
                }
            }
            client.Start(ControlInterface.CreateDiscoveryActivity(_discoveryTransferMethodHandles, -1, TransferId));

            return client.Handle != 0;
        }

        private bool StartListen(string networkPassword)
        {
            var client = new ActivityClient(this);
            // Deleting the listen activity shuts the whole engine down.
            client.AfterDeletedCallback += (info) =>
            {
                Shutdown(true);
            };

            if (IsResuming)
            {
                var info = ((PcmoverServiceAnalysis)ServiceData).GetActivity(ActivityType.Listen);
                if (info != null)
                {
                    _listenTransferMethodHandles = ControlInterface.GetActivityTransferMethodHandles(info.Handle);
                    client.Resume(ActivityType.Listen, info);
                    return true;
                }
            }

            // Types follow the policy flags: rendezvous sockets add plain and SSL TCP/IP, and
            // physical PIN adds bulk crossover. With both flags set, three types are created; with
            // neither, the list stays empty.
            var types = new System.Collections.Generic.List<TransferMethodType>();
            var enabledMethods = ControlInterface.GetPolicyData().Connection.EnabledMethods;
            if ((enabledMethods & ConnectionPolicyMethods.SocketUsingRendezvous) != 0)
            {
                types.Add(TransferMethodType.TcpIp);
                types.Add(TransferMethodType.TcpIpSsl);

            }
            if (enabledMethods.HasFlag(ConnectionPolicyMethods.SocketUsingPinPhysical))
            {
                types.Add(TransferMethodType.BulkCrossover);
            }
            _listenTransferMethodHandles = CreateTransferMethods(types, networkPassword);
            client.Start(ControlInterface.CreateListenActivity(_listenTransferMethodHandles, TransferId));
            return client.Handle != 0;
        }

        private void OnActivityChanged(DataChangeInfo<ActivityInfo> activityChange)
        {
            if (activityChange.Change == MonitorChangeType.Changed)
            {
                // Only Changed updates reach the activity clients; other change types are dropped.
                ActivityClients.OnActivityInfoChanged(activityChange.Data);
            }
        }

        private void OnProgress(ActivityProgressInfo info)
        {
            ActivityClients.OnProgress(info.ActivityInfo, info.ProgressInfo);
        }

        /// <summary>
        /// Creates one TCP/IP transfer method (SSL when bUseSSL) and tags the machine with it. It
        /// then either sets the direction, marking the machine as not old, or adds it as a remote
        /// machine. On failure it deletes the method and resets the handle to 0; on success
        /// OnMachineStatus later watches that handle.
        /// </summary>
        internal bool AttemptReverseConnection(ConnectableMachine machine, bool bSetDirection,bool bUseSSL)
        {
            _transferMethodHandle = ControlInterface.CreateTransferMethod(bUseSSL ? TransferMethodType.TcpIpSsl : TransferMethodType.TcpIp);
            machine.TransferMethodHandle = _transferMethodHandle;
            machine.Status = DiscoveredMachineStatus.TransferMethodCreated;
            if (bSetDirection)
            {
                machine.IsOld = false;
                if (!ControlInterface.SetDirection(machine))
                {
                    ControlInterface.DeleteTransferMethod(_transferMethodHandle);
                    _transferMethodHandle = 0;
                    return false;
                }

            }
            else
            {
                if (!ControlInterface.AddRemoteMachine(machine, TransferId, true))
                {
                    ControlInterface.DeleteTransferMethod(_transferMethodHandle);
                    _transferMethodHandle = 0;
                    return false;
                }
            }

            return true;
        }
    }
}
