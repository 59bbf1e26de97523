/*
 * Exposes one service object in front of three back ends: the migration engine, the download
 * service and the loader, all reached through UnifiedState. Loader calls and queries pass straight
 * through; the two status queries first check the controller's callback. Monitor configuration
 * updates a shared manager with this session's request and then sends the back end the manager's
 * RequiredState. Control is gated. A client must first win BecomeController, which claims the
 * local manager before asking the back end and releases that claim if the back end refuses or
 * throws. Each later control operation calls the local VerifyControl and is then forwarded
 * unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using System.Runtime.CompilerServices;
using System.ServiceModel;

namespace Elretra.PcmoverUnified.Service
{
    using System.Security.Principal;

    /// <summary>
    /// A single instance serves every session with concurrent calls. Because of this, per-client
    /// identity comes from the abstract session members, and all shared state lives in State, whose
    /// managers must handle concurrent callers.
    /// </summary>
    [ServiceBehavior(Namespace = "http://pcmover.example/services/unifiedcontracts/v2.0056",
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public abstract class UnifiedClient :
        IPcmoverUnified,
        ITopUnified,
        IPcmoverControl,
        IPcmoverMonitor,
        IPcmoverQuery,
        IDownloadControl,
        IDownloadMonitor,
        IDownloadQuery,
        IPcmoverLoaderBase
    {
        /// <summary>
        /// Set once in the constructor, because a get-only auto-property cannot be reassigned
        /// later. Every back-end client, callback state and manager used below is read through it,
        /// so whatever it holds is shared by all sessions.
        /// </summary>
        public UnifiedState State { get; }
        /// <summary>
        /// Expression-bodied, so the trace source is read from State on each use rather than
        /// captured at construction.
        /// </summary>
        public LlTraceSource Ts => State.Ts;

        /// <summary>
        /// Both control managers are built over the shared callback states in State. Since the
        /// service is a single instance, they are created once and then shared by every session.
        /// </summary>
        public UnifiedClient(UnifiedState unifiedState)
        {
            // Must come before the next two lines, which read State.PcmoverCcs and
            // State.DownloadCcs through this property and would otherwise dereference an
            // unassigned State.
            State = unifiedState;
            // Each manager gets this client together with one callback state from State: the
            // engine's here and the download service's on the next line. The two control paths
            // therefore keep separate manager objects.
            PcmoverCcm = new UnifiedControlCallbackManager(this, State.PcmoverCcs);
            DownloadCcm = new UnifiedControlCallbackManager(this, State.DownloadCcs);
        }

        #region IPcmoverUnified

        /// <summary>
        /// Registers the unified monitor callback for this session only. Nothing is forwarded to
        /// the engine or download service here.
        /// </summary>
        public void ConfigureMonitorCallbacksUnified(CallbackState monitorCallbackState)
        {
            // The session id and callback are read from the host's abstract members at call time.
            // They therefore describe whichever session made this call, not a session fixed at
            // construction. Unlike the engine and download monitor methods, no RequiredState is
            // read back afterwards.
            State.UnifiedMcm.Configure(monitorCallbackState, CurrentSessionId, CurrentUnifiedCallback);
        }

        public AvailablePcmoverContracts GetAvailableContracts()
        {
            // Read from State with no controller check and no per-session filtering, so any
            // connected session gets the same answer.
            return State.AvailableContracts;
        }

        #endregion IPcmoverUnified

        #region IPcmoverLoaderBase

        /// <summary>
        /// These are supplied by the concrete host per call, and they identify the caller to the
        /// callback managers.
        /// </summary>
        public abstract string CurrentSessionId { get; }
        /// <summary>
        /// Passed with CurrentSessionId to each monitor manager's Configure, so the manager
        /// receives the callback channel of the session that is calling.
        /// </summary>
        public abstract IPcmoverUnifiedCallback CurrentUnifiedCallback { get; }
        public abstract IIdentity SecurityPrimaryIdentity { get; }
        public abstract WindowsIdentity SecurityWindowsIdentity { get; }
        public abstract string CallerScheme { get; }

        /// <summary>
        /// Expression-bodied, so each loader call reads State.LoaderClient afresh. All four loader
        /// wrappers below share this one accessor.
        /// </summary>
        private IPcmoverLoaderBase LoaderClient => State.LoaderClient;

        /// <summary>
        /// Loader calls are forwarded with no controller check.
        /// </summary>
        LoaderInfo IPcmoverLoaderBase.GetLoaderInfo(LoaderInfoFlags flags)
        {
            // An explicit interface implementation, so it is reached through IPcmoverLoaderBase
            // rather than as a public member of the class. The flags and the returned LoaderInfo
            // pass through unchanged.
            return LoaderClient.GetLoaderInfo(flags);
        }

        LoadResult IPcmoverLoaderBase.Load(IDictionary environment)
        {
            // The environment dictionary is handed to the loader as given. Nothing here copies or
            // inspects it, and a null argument reaches the loader as null.
            return LoaderClient.Load(environment);
        }

        bool IPcmoverLoaderBase.UninstallLoader()
        {
            // The loader's boolean is returned as is. No local controller or monitor record is
            // touched, whatever the result.
            return LoaderClient.UninstallLoader();
        }

        LoadResult IPcmoverLoaderBase.Unload()
        {
            // Like Load, the loader's LoadResult is returned unchanged, and no manager in State is
            // updated here.
            return LoaderClient.Unload();
        }

        #endregion IPcmoverLoaderBase

        #region IDownloadQuery

        /// <summary>
        /// State.DownloadClient is also returned as IDownloadMonitor and IDownloadControl below.
        /// The one object therefore serves as the query, monitor and control endpoint, and each
        /// property type only narrows which members a region can call.
        /// </summary>
        private IDownloadQuery DownloadQuery => State.DownloadClient;

        public DownloadStatusInfo GetDownloadStatus()
        {
            // Checked before the query so that a controller whose callbacks failed is released
            // before its status is reported. The status call still goes ahead whether or not the
            // check passed.
            ValidateDownloadControlCallback();
            return DownloadQuery.GetDownloadStatus();
        }

        /// <summary>
        /// Unlike GetDownloadStatus, this runs no callback validation, so asking for the version
        /// never releases a download controller.
        /// </summary>
        public Version GetDownloadVersion()
        {
            return DownloadQuery.GetDownloadVersion();
        }

        #endregion IDownloadQuery

        #region IDownloadMonitor

        /// <summary>
        /// The same DownloadClient object as DownloadQuery, seen through its monitor interface.
        /// </summary>
        private IDownloadMonitor DownloadMonitor => State.DownloadClient;
        /// <summary>
        /// Exposed publicly and read through State on each access, so a host sees the same manager
        /// object that this class configures for every session.
        /// </summary>
        public UnifiedMonitorCallbackManager DownloadMcm => State.DownloadMcm;

        /// <summary>
        /// The per-session monitor manager is updated first, and then the download service gets the
        /// manager's RequiredState rather than the caller's state. Because of this, the download
        /// service's callbacks reflect what the manager requires across its sessions, not just this
        /// caller's request.
        /// </summary>
        void IDownloadMonitor.ConfigureMonitorCallbacks(CallbackState monitorCallbackState)
        {
            // Configure must come before the RequiredState read on the next line. In the reverse
            // order, the download service would be sent the value from before this session's
            // request was recorded.
            DownloadMcm.Configure(monitorCallbackState, CurrentSessionId, CurrentUnifiedCallback);
            // If this call throws, DownloadMcm has already recorded the session's request, so the
            // exception reaches the caller after the local update.
            DownloadMonitor.ConfigureMonitorCallbacks(DownloadMcm.RequiredState);
        }

        #endregion IDownloadMonitor

        #region IDownloadControlCallback

        /// <summary>
        /// The same object as DownloadControl below. This name is used by the handshake methods and
        /// the callback check, none of which call VerifyDownloadControl.
        /// </summary>
        private IDownloadControl DownloadServiceController => State.DownloadClient;
        /// <summary>
        /// Assigned only in the constructor; the private setter keeps code outside the class from
        /// replacing it. It is the local record that VerifyDownloadControl and IsController consult
        /// for download control.
        /// </summary>
        public UnifiedControlCallbackManager DownloadCcm { get; private set; }

        /// <summary>
        /// Uses CallerMemberName, so the name of the forwarded operation reaches VerifyControl
        /// without each wrapper spelling it out.
        /// </summary>
        private void VerifyDownloadControl([CallerMemberName] string caller = "")
        {
            // Any exception VerifyControl throws propagates out of the calling wrapper before its
            // forwarding line runs, so the download service is not called for that operation.
            DownloadCcm.VerifyControl(caller);
        }

        /// <summary>
        /// Returns true only when both the local manager and the download service accept. Every
        /// other path ends with the local claim either never taken or released by
        /// StopBeingController.
        /// </summary>
        bool IDownloadControl.BecomeController(CallbackState controlCallbackState)
        {
            // The local claim is taken before the download service is asked. A caller refused here
            // never reaches the download service, so a second client cannot displace the current
            // controller there.
            if (!DownloadCcm.BecomeController(controlCallbackState))
            {
                Ts.TraceInformation("Could not become Download controller");
                return false;
            }

            try
            {
                // The download service receives the same callback state the local manager just
                // accepted, so both sides are configured from one value.
                if (DownloadServiceController.BecomeController(controlCallbackState))
                {
                    return true;
                }
            }
            catch
            {
                // A service that cannot be reached refuses too, so the local claim goes.
                DownloadCcm.StopBeingController();
                // A bare throw rethrows the original exception with its stack trace, so the caller
                // sees the download service's failure rather than a false result.
                throw;
            }

            // Reached only after the local manager accepted the caller, so the local claim is
            // undone below; otherwise this host would keep a controller the download service
            // refused, and VerifyDownloadControl would let that caller through while the download
            // service rejects its calls.
            Ts.TraceInformation("We could become Download controller locally, but Download did not allow it, for unknown reason");

            DownloadCcm.StopBeingController();
            return false;
        }

        /// <summary>
        /// No controller check is made here. The caller's state is passed to both the local manager
        /// and the download service in that order, so the two are kept in step.
        /// </summary>
        void IDownloadControl.ConfigureControlCallbacks(CallbackState controlCallbackState)
        {
            // If the local manager throws here, the download service is never configured. If the
            // service call on the next line throws instead, DownloadCcm already holds the new
            // state.
            DownloadCcm.ConfigureControlCallbacks(controlCallbackState);
            DownloadServiceController.ConfigureControlCallbacks(controlCallbackState);
        }

        /// <summary>
        /// A caller that is not the local controller returns without effect, so it cannot release
        /// control held by another client on the download service.
        /// </summary>
        void IDownloadControl.StopBeingController()
        {
            // The answer comes from the local manager alone; the download service is not asked
            // whether this caller controls it.
            if (!DownloadCcm.IsController)
            {
                return;
            }

            // The local claim is dropped first, so from this point control calls are refused here
            // even if the download service call below throws.
            DownloadCcm.StopBeingController();
            // Any exception from the download service reaches the caller, with the local claim
            // already released by the previous line.
            DownloadServiceController.StopBeingController();
        }

        /// <summary>
        /// Runs on every GetDownloadStatus, so a status poll is what notices a controller whose
        /// control callback has been disabled. In that case the download service is told to stop,
        /// and the result is not used by the caller.
        /// </summary>
        private bool ValidateDownloadControlCallback()
        {
            // The check is made on the manager's State object rather than through the manager. A
            // true result returns at once, with no change on either side.
            if (DownloadCcm.State.ValidateControlCallback())
            {
                return true;
            }

            // Only the download service is released here; DownloadCcm itself is not called, so the
            // local controller record is left to whatever ValidateControlCallback did to
            // DownloadCcm.State.
            Ts.TraceInformation("DownloadControlCallback was disabled, so we will stop being controller");
            // If this call throws, the exception leaves GetDownloadStatus before its status query
            // runs, so that poll returns no status.
            DownloadServiceController.StopBeingController();
            return false;
        }

        #endregion IDownloadControlCallback

        #region IDownloadControl

        /// <summary>
        /// Narrowed to IDownloadControl like DownloadServiceController, and kept as a separate name
        /// for the gated operations in this region.
        /// </summary>
        private IDownloadControl DownloadControl => State.DownloadClient;

        /// <summary>
        /// Every download control operation is verified before it is forwarded, so the download
        /// service only ever receives calls from the local controller.
        /// </summary>
        void IDownloadControl.CancelPackage(string Id)
        {
            // Id reaches the download service unchanged, and only after VerifyDownloadControl has
            // returned without throwing.
            VerifyDownloadControl();
            DownloadControl.CancelPackage(Id);
        }

        ObservableCollection<DownloadPackage> IDownloadControl.GetDownloadPackages()
        {
            VerifyDownloadControl();
            // The collection comes straight from the download service. Nothing here copies or
            // filters it per session.
            return DownloadControl.GetDownloadPackages();
        }

        void IDownloadControl.PerformPendingReboot()
        {
            VerifyDownloadControl();
            // The reboot request is forwarded only once the local controller check has passed, the
            // same as the non-destructive operations in this region.
            DownloadControl.PerformPendingReboot();
        }

        void IDownloadControl.ProcessAll()
        {
            VerifyDownloadControl();
            DownloadControl.ProcessAll();
        }

        void IDownloadControl.SetDataFile(string DataFile)
        {
            VerifyDownloadControl();
            // DataFile is forwarded as given, including a null or empty value, because this
            // wrapper does no validation of its own.
            DownloadControl.SetDataFile(DataFile);
        }

        void IDownloadControl.UpdateRunKey(string ValueName, string Value, bool Remove)
        {
            VerifyDownloadControl();
            // All three arguments, including the Remove flag, pass through unchanged; this wrapper
            // does not interpret them.
            DownloadControl.UpdateRunKey(ValueName, Value, Remove);
        }

        #endregion IDownloadControl

        #region IPcmoverControlCallback

        /// <summary>
        /// The same PcmoverClient object as PcmoverControl below. This name serves the controller
        /// handshake methods, which skip VerifyPcmoverControl.
        /// </summary>
        private IPcmoverControl PcmoverServiceController => State.PcmoverClient;
        /// <summary>
        /// Built once in the constructor. It holds the local engine controller record that
        /// VerifyPcmoverControl, IsController and ValidatePcmoverControlCallback consult.
        /// </summary>
        public UnifiedControlCallbackManager PcmoverCcm { get; private set; }

        /// <summary>
        /// Uses CallerMemberName, so the name of the forwarded operation reaches VerifyControl
        /// without each wrapper spelling it out.
        /// </summary>
        private void VerifyPcmoverControl([CallerMemberName] string caller = "")
        {
            // If VerifyControl throws, the exception leaves the calling wrapper before its
            // forwarding line, so the engine never receives that operation.
            PcmoverCcm.VerifyControl(caller);
        }

        /// <summary>
        /// Succeeds only if both sides agree. A local refusal, an engine refusal or an engine
        /// exception all leave this session without a local claim.
        /// </summary>
        bool IPcmoverControl.BecomeController(CallbackState controlCallbackState)
        {
            // The local claim is taken before the engine is asked. A caller refused here never
            // reaches the engine, so a second client cannot displace the current controller there.
            if (!PcmoverCcm.BecomeController(controlCallbackState))
            {
                Ts.TraceInformation("Could not become PCmover controller");
                return false;
            }

            try
            {
                // The engine receives the exact callback state that PcmoverCcm accepted a moment
                // earlier.
                if (PcmoverServiceController.BecomeController(controlCallbackState))
                {
                    return true;
                }
            }
            catch
            {
                // A service that cannot be reached refuses too, so the local claim goes.
                PcmoverCcm.StopBeingController();
                // Rethrown after StopBeingController has run on the local manager, so the caller
                // gets the engine's exception instead of false.
                throw;
            }

            // Reached only after the local manager accepted the caller, so the local claim is
            // undone below; otherwise this host would keep a controller the engine refused, and
            // VerifyPcmoverControl would let that caller through while the engine rejects its
            // calls.
            Ts.TraceInformation("We could become PCmover controller locally, but PCmover did not allow it, for unknown reason");

            PcmoverCcm.StopBeingController();
            return false;
        }

        /// <summary>
        /// No controller check is made here. The caller's state is passed to both the local manager
        /// and the engine in that order, so the two are kept in step.
        /// </summary>
        void IPcmoverControl.ConfigureControlCallbacks(CallbackState controlCallbackState)
        {
            // The engine is updated only if the local call returns. If the engine call on the next
            // line throws, PcmoverCcm keeps the state it was just given.
            PcmoverCcm.ConfigureControlCallbacks(controlCallbackState);
            PcmoverServiceController.ConfigureControlCallbacks(controlCallbackState);
        }

        /// <summary>
        /// A caller that is not the local controller returns without effect, so it cannot release
        /// control held by another client on the engine.
        /// </summary>
        void IPcmoverControl.StopBeingController()
        {
            // The decision rests on the local manager alone; the engine is not asked whether this
            // caller controls it.
            if (!PcmoverCcm.IsController)
            {
                return;
            }

            // The local claim is dropped first, so from this point control calls are refused here
            // even if the engine call below throws.
            PcmoverCcm.StopBeingController();
            // An exception from the engine propagates to the caller after the local claim has
            // already been dropped.
            PcmoverServiceController.StopBeingController();
        }

        /// <summary>
        /// Runs on every GetPcmoverStatus, so a status poll is what notices a controller whose
        /// control callback has been disabled. In that case the engine is told to stop, and the
        /// result is not used by the caller.
        /// </summary>
        private bool ValidatePcmoverControlCallback()
        {
            // A true result returns immediately, and the engine and PcmoverCcm are left as they
            // were.
            if (PcmoverCcm.State.ValidateControlCallback())
            {
                return true;
            }

            // Only the engine is released here; PcmoverCcm itself is not called, so the local
            // controller record is left to whatever ValidateControlCallback did to
            // PcmoverCcm.State.
            Ts.TraceInformation("PcmoverControlCallback was disabled, so we will stop being controller");
            // If the engine throws here, GetPcmoverStatus ends with that exception before the
            // status query is made.
            PcmoverServiceController.StopBeingController();
            return false;
        }

        #endregion IPcmoverControlCallback

        #region IPcmoverControl

        /// <summary>
        /// PcmoverControl and PcmoverServiceController both read State.PcmoverClient, so gated
        /// operations and handshake calls reach the same engine object.
        /// </summary>
        private IPcmoverControl PcmoverControl => State.PcmoverClient;

        /// <summary>
        /// Every engine control operation is verified before it is forwarded, so the engine only
        /// ever receives calls from the local controller. This includes read-style calls such as
        /// GetControllerProperty.
        /// </summary>
        bool IPcmoverControl.ApplyDataUpdate()
        {
            VerifyPcmoverControl();
            // The engine's boolean is returned as is; a false from the engine is not turned into
            // an exception here.
            return PcmoverControl.ApplyDataUpdate();
        }

        AppUpdateData IPcmoverControl.CheckForUpdate()
        {
            VerifyPcmoverControl();
            return PcmoverControl.CheckForUpdate();
        }

        RebootPendingReasons IPcmoverControl.CheckRebootPending()
        {
            VerifyPcmoverControl();
            return PcmoverControl.CheckRebootPending();
        }

        void IPcmoverControl.ClearAllProperties()
        {
            VerifyPcmoverControl();
            PcmoverControl.ClearAllProperties();
        }

        bool IPcmoverControl.ConfigureAppInventoryActivity(int appInventoryActivityHandle, AppInventoryAmount amount)
        {
            VerifyPcmoverControl();
            // The activity handle is not compared here with activities this session created. It
            // goes to the engine as given.
            return PcmoverControl.ConfigureAppInventoryActivity(appInventoryActivityHandle, amount);
        }

        ActivityInfo IPcmoverControl.CreateAppInventoryActivity(int machineHandle, AppInventoryAmount amount)
        {
            VerifyPcmoverControl();
            // The ActivityInfo from the engine is returned unchanged. Starting or deleting the
            // activity later passes the controller check again.
            return PcmoverControl.CreateAppInventoryActivity(machineHandle, amount);
        }

        ActivityInfo IPcmoverControl.CreateBuildChangeListsActivity(int fillTaskHandle)
        {
            VerifyPcmoverControl();
            return PcmoverControl.CreateBuildChangeListsActivity(fillTaskHandle);
        }

        /// <summary>
        /// Declared public rather than as an explicit implementation, so it can be called on the
        /// class itself as well as through the interface. The controller check applies either way.
        /// </summary>
        public string GetDefaultCertificateName()
        {
            VerifyPcmoverControl();
            return PcmoverControl.GetDefaultCertificateName();
        }

        /// <summary>
        /// The handle list, timeout and discovery id go to the engine unchanged. The enumerable is
        /// passed by reference and is not copied here.
        /// </summary>
        ActivityInfo IPcmoverControl.CreateDiscoveryActivity(IEnumerable<int> transferMethodHandles, int timeout, string discoveryId)
        {
            VerifyPcmoverControl();
            return PcmoverControl.CreateDiscoveryActivity(transferMethodHandles, timeout, discoveryId);
        }

        /// <summary>
        /// Public, like GetDefaultCertificateName, and gated the same way. The bSecure flag is
        /// forwarded without change.
        /// </summary>
        public bool AddRemoteMachine(ConnectableMachine machine, string discoveryId, bool bSecure)
        {
            VerifyPcmoverControl();
            return PcmoverControl.AddRemoteMachine(machine, discoveryId, bSecure);
        }

        /// <summary>
        /// The three-argument overload. The one-argument GetSerialNumberInfo further down is a
        /// separate engine call, and both are gated.
        /// </summary>
        SerialNumberInfo IPcmoverControl.GetSerialNumberInfo(string serialNumber, int validationType, string subEditionId)
        {
            VerifyPcmoverControl();
            return PcmoverControl.GetSerialNumberInfo(serialNumber, validationType, subEditionId);
        }

        ActivityInfo IPcmoverControl.CreateConnectionActivity(ConnectionActivityParameters connectionParams)
        {
            VerifyPcmoverControl();
            return PcmoverControl.CreateConnectionActivity(connectionParams);
        }

        ActivityInfo IPcmoverControl.CreateReceiverActivity(int transferMethodHandle)
        {
            VerifyPcmoverControl();
            return PcmoverControl.CreateReceiverActivity(transferMethodHandle);
        }

        IEnumerable<ConnectionCandidate> IPcmoverControl.GetConnectionCandidates(int connectionActivityHandle)
        {
            VerifyPcmoverControl();
            return PcmoverControl.GetConnectionCandidates(connectionActivityHandle);
        }

        bool IPcmoverControl.AddMachine(int connectionActivityHandle, ConnectionInfo connectionInfo)
        {
            VerifyPcmoverControl();
            return PcmoverControl.AddMachine(connectionActivityHandle, connectionInfo);
        }

        bool IPcmoverControl.SetRoles(int connectionActivityHandle, ConnectionInfo connectionInfo, CommandRole localRole, TransferRole remoteRole)
        {
            VerifyPcmoverControl();
            // Both role values are forwarded as given; no local check compares them with each
            // other or with the connection.
            return PcmoverControl.SetRoles(connectionActivityHandle, connectionInfo, localRole, remoteRole);
        }

        bool IPcmoverControl.PrepareConnectionForTransfer(int connectionActivityHandle, ConnectionInfo connectionInfo)
        {
            VerifyPcmoverControl();
            return PcmoverControl.PrepareConnectionForTransfer(connectionActivityHandle, connectionInfo);
        }

        SslInfo IPcmoverControl.GetConnectionSslInfo(int connectionActivityHandle, ConnectionInfo connectionInfo)
        {
            VerifyPcmoverControl();
            // SSL details for a connection are forwarded only after the controller check, like the
            // write operations.
            return PcmoverControl.GetConnectionSslInfo(connectionActivityHandle, connectionInfo);
        }

        ActivityInfo IPcmoverControl.CreateExpandSnapshotActivity(ExpandSnapshotActivityParameters esaParameters)
        {
            VerifyPcmoverControl();
            return PcmoverControl.CreateExpandSnapshotActivity(esaParameters);
        }

        FillTaskData IPcmoverControl.CreateFillTask(int oldMachineHandle, int newMachineHandle, int transferMethodHandle, string selectionRoots)
        {
            VerifyPcmoverControl();
            // selectionRoots is passed as a single string and is not parsed or checked in this
            // wrapper.
            return PcmoverControl.CreateFillTask(oldMachineHandle, newMachineHandle, transferMethodHandle, selectionRoots);
        }

        ActivityInfo IPcmoverControl.CreateGenerateReportsActivity(int taskHandle, IEnumerable<ReportData> reports)
        {
            VerifyPcmoverControl();
            return PcmoverControl.CreateGenerateReportsActivity(taskHandle, reports);
        }

        ActivityInfo IPcmoverControl.CreateGetSnapshotActivity(int transferMethodHandle)
        {
            VerifyPcmoverControl();
            return PcmoverControl.CreateGetSnapshotActivity(transferMethodHandle);
        }

        ActivityInfo IPcmoverControl.CreateListenActivity(IEnumerable<int> transferMethodHandles, string discoveryId)
        {
            VerifyPcmoverControl();
            return PcmoverControl.CreateListenActivity(transferMethodHandles, discoveryId);
        }

        /// <summary>
        /// Public, like AddRemoteMachine. The remote machine object passes through unchanged after
        /// the check.
        /// </summary>
        public bool SetDirection(ConnectableMachine remoteMachine)
        {
            VerifyPcmoverControl();
            return PcmoverControl.SetDirection(remoteMachine);
        }

        ActivityInfo IPcmoverControl.CreateLoadMovingJournalActivity(int transferMethodHandle)
        {
            VerifyPcmoverControl();
            return PcmoverControl.CreateLoadMovingJournalActivity(transferMethodHandle);
        }

        ActivityInfo IPcmoverControl.CreateSaveMovingVanActivity(int fileTransferMethodHandle, int fillTaskHandle)
        {
            VerifyPcmoverControl();
            return PcmoverControl.CreateSaveMovingVanActivity(fileTransferMethodHandle, fillTaskHandle);
        }

        ActivityInfo IPcmoverControl.CreateSaveSnapshotActivity(int fileTransferMethodHandle, int machineHandle)
        {
            VerifyPcmoverControl();
            return PcmoverControl.CreateSaveSnapshotActivity(fileTransferMethodHandle, machineHandle);
        }

        ActivityInfo IPcmoverControl.CreateTransferActivity(TransferActivityParameters transferActivityParameters)
        {
            VerifyPcmoverControl();
            return PcmoverControl.CreateTransferActivity(transferActivityParameters);
        }

        int IPcmoverControl.CreateTransferMethod(TransferMethodType tm)
        {
            VerifyPcmoverControl();
            // The engine's integer handle is returned unchanged. This wrapper neither stores it
            // nor ties it to the calling session.
            return PcmoverControl.CreateTransferMethod(tm);
        }

        ActivityInfo IPcmoverControl.CreateUndoActivity()
        {
            VerifyPcmoverControl();
            return PcmoverControl.CreateUndoActivity();
        }

        bool IPcmoverControl.DeleteActivity(int activityHandle)
        {
            VerifyPcmoverControl();
            // Deleting is gated like creating. The handle is not checked locally, and the engine's
            // boolean is returned as is.
            return PcmoverControl.DeleteActivity(activityHandle);
        }

        bool IPcmoverControl.DeleteMachine(int machineHandle)
        {
            VerifyPcmoverControl();
            return PcmoverControl.DeleteMachine(machineHandle);
        }

        bool IPcmoverControl.DeleteTask(int taskHandle)
        {
            VerifyPcmoverControl();
            return PcmoverControl.DeleteTask(taskHandle);
        }

        bool IPcmoverControl.DeleteTransferMethod(int transferMethodHandle)
        {
            VerifyPcmoverControl();
            return PcmoverControl.DeleteTransferMethod(transferMethodHandle);
        }

        IDictionary<string, string> IPcmoverControl.GetAllControllerProperties()
        {
            VerifyPcmoverControl();
            // The dictionary from the engine is returned itself; nothing here copies it.
            return PcmoverControl.GetAllControllerProperties();
        }

        IEnumerable<ConnectableMachine> IPcmoverControl.GetConnectableMachines(int discoveryActivityHandle)
        {
            VerifyPcmoverControl();
            return PcmoverControl.GetConnectableMachines(discoveryActivityHandle);
        }

        string IPcmoverControl.GetControllerProperty(string key)
        {
            VerifyPcmoverControl();
            // The query region's GetPublicProperty needs no control, whereas this
            // controller-property read goes through the gate.
            return PcmoverControl.GetControllerProperty(key);
        }

        IEnumerable<TransferMethodType> IPcmoverControl.GetDiscoveryTransferMethods()
        {
            VerifyPcmoverControl();
            return PcmoverControl.GetDiscoveryTransferMethods();
        }

        EngineLogData IPcmoverControl.GetEngineLogData()
        {
            VerifyPcmoverControl();
            return PcmoverControl.GetEngineLogData();
        }

        AuthorizationRequestData IPcmoverControl.GetAuthorizationData()
        {
            VerifyPcmoverControl();
            // Authorization data can be read and written only through the gate: both this read and
            // SetAuthorizationData below call VerifyPcmoverControl first.
            return PcmoverControl.GetAuthorizationData();
        }

        bool IPcmoverControl.SetAuthorizationData(AuthorizationRequestData authRequest)
        {
            VerifyPcmoverControl();
            return PcmoverControl.SetAuthorizationData(authRequest);
        }


        SslInfo IPcmoverControl.GetLocalSslInfo()
        {
            VerifyPcmoverControl();
            return PcmoverControl.GetLocalSslInfo();
        }

        IEnumerable<NetworkInfo> IPcmoverControl.GetNetworkInfos()
        {
            VerifyPcmoverControl();
            return PcmoverControl.GetNetworkInfos();
        }

        string IPcmoverControl.GetPolicy(RequestedPage page)
        {
            VerifyPcmoverControl();
            return PcmoverControl.GetPolicy(page);
        }

        SecurityProductsData IPcmoverControl.GetSecurityProducts()
        {
            VerifyPcmoverControl();
            return PcmoverControl.GetSecurityProducts();
        }

        /// <summary>
        /// The one-argument overload. It is distinct from the three-argument version above but is
        /// gated the same way.
        /// </summary>
        SerialNumberInfo IPcmoverControl.GetSerialNumberInfo(string serialNumber)
        {
            VerifyPcmoverControl();
            return PcmoverControl.GetSerialNumberInfo(serialNumber);
        }

        SslInfo IPcmoverControl.GetSslInfo(int networkTransferMethodHandle)
        {
            VerifyPcmoverControl();
            return PcmoverControl.GetSslInfo(networkTransferMethodHandle);
        }

        DateTime IPcmoverControl.GetUndoTime()
        {
            VerifyPcmoverControl();
            return PcmoverControl.GetUndoTime();
        }

        uint IPcmoverControl.GetValidNetworkAdapterCount()
        {
            VerifyPcmoverControl();
            return PcmoverControl.GetValidNetworkAdapterCount();
        }

        string IPcmoverControl.GetWindowsOld()
        {
            VerifyPcmoverControl();
            return PcmoverControl.GetWindowsOld();
        }

        PcmoverState IPcmoverControl.InitPcmoverApp(InitPcmoverData data)
        {
            VerifyPcmoverControl();
            // Runs behind the controller check like the other operations here. PcmoverCcm is not
            // changed by initialisation.
            return PcmoverControl.InitPcmoverApp(data);
        }

        bool IPcmoverControl.LaunchStartupAutoRun()
        {
            VerifyPcmoverControl();
            return PcmoverControl.LaunchStartupAutoRun();
        }

        IEnumerable<CategoryDefinition> IPcmoverControl.MachineGetCategories(int machineHandle, CategoryParameters categoryParameters, RequestedPage page)
        {
            VerifyPcmoverControl();
            return PcmoverControl.MachineGetCategories(machineHandle, categoryParameters, page);
        }

        MachineDriveInfo IPcmoverControl.MachineGetDriveInfo(int machineHandle)
        {
            VerifyPcmoverControl();
            return PcmoverControl.MachineGetDriveInfo(machineHandle);
        }

        IEnumerable<DriveSpaceData> IPcmoverControl.MachineGetDriveSpace(int machineHandle)
        {
            VerifyPcmoverControl();
            return PcmoverControl.MachineGetDriveSpace(machineHandle);
        }

        IEnumerable<ApplicationData> IPcmoverControl.MachineGetApplications(int machineHandle, GetApplicationsParameters parameters, RequestedPage page )
        {
            VerifyPcmoverControl();
            return PcmoverControl.MachineGetApplications(machineHandle, parameters, page );
        }

        IEnumerable<ApplicationData> IPcmoverControl.MachineGetMicrosoftOfficeTrialApps(int machineHandle, GetApplicationsParameters parameters)
        {
            VerifyPcmoverControl();
            return PcmoverControl.MachineGetMicrosoftOfficeTrialApps(machineHandle, parameters);
        }

        bool IPcmoverControl.MarkUserDeferredComplete(string userName, string userSid)
        {
            VerifyPcmoverControl();
            return PcmoverControl.MarkUserDeferredComplete(userName, userSid);
        }

        bool IPcmoverControl.Reboot(uint delay)
        {
            VerifyPcmoverControl();
            // The delay is forwarded unchanged. Like ShutdownPcmoverApp, the reboot request passes
            // the same controller check as the read-style calls.
            return PcmoverControl.Reboot(delay);
        }

        bool IPcmoverControl.RefreshNetworkAdapters()
        {
            VerifyPcmoverControl();
            return PcmoverControl.RefreshNetworkAdapters();
        }

        TestResultData IPcmoverControl.RunTest(TestParameterData p)
        {
            VerifyPcmoverControl();
            return PcmoverControl.RunTest(p);
        }

        void IPcmoverControl.SendCallbackReply(int replyHandle, int reply)
        {
            VerifyPcmoverControl();
            // The reply handle and value reach the engine only after the controller check has
            // passed.
            PcmoverControl.SendCallbackReply(replyHandle, reply);
        }

        void IPcmoverControl.SetControllerProperty(string key, string value)
        {
            VerifyPcmoverControl();
            PcmoverControl.SetControllerProperty(key, value);
        }

        void IPcmoverControl.SetEngineLogData(EngineLogData data)
        {
            VerifyPcmoverControl();
            PcmoverControl.SetEngineLogData(data);
        }

        bool IPcmoverControl.SetFileTransferMethodInfo(int fileTransferMethodHandle, FileTransferMethodInfo info)
        {
            VerifyPcmoverControl();
            return PcmoverControl.SetFileTransferMethodInfo(fileTransferMethodHandle, info);
        }

        bool IPcmoverControl.SetImageTransferMethodInfo(int imageTransferMethodHandle, ImageMapData imageMapData)
        {
            VerifyPcmoverControl();
            return PcmoverControl.SetImageTransferMethodInfo(imageTransferMethodHandle, imageMapData);
        }

        bool IPcmoverControl.SetNetworkTransferMethodInfo(int networkTransferMethodHandle, NetworkTransferMethodInfo info)
        {
            VerifyPcmoverControl();
            return PcmoverControl.SetNetworkTransferMethodInfo(networkTransferMethodHandle, info);
        }

        bool IPcmoverControl.SetPolicy(string p, int fullSize, bool firstPage, bool lastPage)
        {
            VerifyPcmoverControl();
            // Policy text arrives in pages marked by firstPage and lastPage. Each page is a
            // separate call and passes the controller check on its own.
            return PcmoverControl.SetPolicy(p, fullSize, firstPage, lastPage);
        }

        PolicyData IPcmoverControl.GetPolicyData()
        {
            VerifyPcmoverControl();
            return PcmoverControl.GetPolicyData();
        }

        void IPcmoverControl.SetProductCulture(string language, string country)
        {
            VerifyPcmoverControl();
            PcmoverControl.SetProductCulture(language, country);
        }

        bool IPcmoverControl.SetProxyAuth(string proxy, string username, string Password)
        {
            VerifyPcmoverControl();
            // The proxy credentials are forwarded as given. They are neither traced nor kept in
            // this class.
            return PcmoverControl.SetProxyAuth(proxy, username, Password);
        }

        void IPcmoverControl.SetPublicProperty(string key, string value)
        {
            VerifyPcmoverControl();
            PcmoverControl.SetPublicProperty(key, value);
        }

        bool IPcmoverControl.SetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle, WinUpgradeTransferMethodInfo info)
        {
            VerifyPcmoverControl();
            return PcmoverControl.SetWinUpgradeTransferMethodInfo(winUpgradeTransferMethodHandle, info);
        }

        PcmoverState IPcmoverControl.ShutdownPcmoverApp(bool terminateService)
        {
            VerifyPcmoverControl();
            // Neither PcmoverCcm nor any monitor manager is changed here, even when
            // terminateService is true, so the local controller record stays as it was.
            return PcmoverControl.ShutdownPcmoverApp(terminateService);
        }

        ActivityInfo IPcmoverControl.StartActivity(int activityHandle)
        {
            VerifyPcmoverControl();
            // The check concerns controller status only. Nothing here compares the activity handle
            // with the session that created it.
            return PcmoverControl.StartActivity(activityHandle);
        }

        ActivityInfo IPcmoverControl.StopActivity(int activityHandle)
        {
            VerifyPcmoverControl();
            return PcmoverControl.StopActivity(activityHandle);
        }

        bool IPcmoverControl.SuspendSleep(bool suspend)
        {
            VerifyPcmoverControl();
            return PcmoverControl.SuspendSleep(suspend);
        }

        CustomizationData IPcmoverControl.TaskChangeApplicationData(int taskHandle, ApplicationData data)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskChangeApplicationData(taskHandle, data);
        }

        CustomizationData IPcmoverControl.TaskChangeContainerData(int taskHandle, ItemType type, string containerPath, string itemName, bool isContainer, bool? userSelected, string target, bool containerAllAppsOnly)
        {
            VerifyPcmoverControl();
            // userSelected is nullable and is forwarded as is, null included. The other seven
            // arguments also pass without change.
            return PcmoverControl.TaskChangeContainerData(taskHandle, type, containerPath, itemName, isContainer, userSelected, target, containerAllAppsOnly);
        }

        CustomizationData IPcmoverControl.TaskChangeDriveMapping(int taskHandle, DrivePair drivePair)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskChangeDriveMapping(taskHandle, drivePair);
        }

        CustomizationData IPcmoverControl.TaskChangeItemFilter(int taskHandle, ItemType type, int index, ItemFilterData filter)
        {
            VerifyPcmoverControl();
            // index is not range-checked here; any value, including a negative one, reaches the
            // engine as given.
            return PcmoverControl.TaskChangeItemFilter(taskHandle, type, index, filter);
        }

        CustomizationData IPcmoverControl.TaskChangeMigrationItems(int fillTaskHandle, MigrationItemsOption items)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskChangeMigrationItems(fillTaskHandle, items);
        }

        CustomizationData IPcmoverControl.TaskChangeMiscSetting(int fillTaskHandle, MiscSettingData setting)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskChangeMiscSetting(fillTaskHandle, setting);
        }

        CustomizationData IPcmoverControl.TaskChangeUserMapping(int taskHandle, UserMapping userMapping)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskChangeUserMapping(taskHandle, userMapping);
        }

        ApplicationData IPcmoverControl.TaskGetApplicationData(int taskHandle, ulong applicationId)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskGetApplicationData(taskHandle,applicationId);
        }
        
        IEnumerable<ApplicationData> IPcmoverControl.TaskGetApplications(int taskHandle, GetApplicationsParameters parameters, RequestedPage page)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskGetApplications(taskHandle, parameters, page);
        }


        AuthorizationInfo IPcmoverControl.TaskGetAuthorizationInfo(int taskHandle)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskGetAuthorizationInfo(taskHandle);
        }
        
        IEnumerable<TransferrableCategoryDefinition> IPcmoverControl.TaskGetCategories(int taskHandle, CategoryParameters categoryParameters, RequestedPage page)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskGetCategories(taskHandle, categoryParameters, page);
        }

        DriveData IPcmoverControl.TaskGetDriveData(int taskHandle)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskGetDriveData(taskHandle);
        }

        IEnumerable<ItemFilterData> IPcmoverControl.TaskGetItemFilters(int taskHandle, ItemType type)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskGetItemFilters(taskHandle, type);
        }

        MigrationItemsOption? IPcmoverControl.TaskGetMigrationItems(int fillTaskHandle)
        {
            VerifyPcmoverControl();
            // A null result from the engine is returned as null; no default is substituted here.
            return PcmoverControl.TaskGetMigrationItems(fillTaskHandle);
        }

        MiscSettingsData IPcmoverControl.TaskGetMiscSettings(int fillTaskHandle, string uiCultureName)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskGetMiscSettings(fillTaskHandle, uiCultureName);
        }

        IEnumerable<string> IPcmoverControl.TaskGetRedistPackages(int unloadTaskHandle)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskGetRedistPackages(unloadTaskHandle);
        }

        TaskStats IPcmoverControl.TaskGetStats(int taskHandle, bool includeDriveSpace)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskGetStats(taskHandle, includeDriveSpace);
        }

        TransferContainerData IPcmoverControl.TaskGetTransferContainerData(int taskHandle, ItemType type, CategoryDefinition category, string path,
            CountDetail countDetail, RequestedPage page)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskGetTransferContainerData(taskHandle, type, category, path, countDetail, page);
        }

        TransferrableContainerData IPcmoverControl.TaskGetTransferrableContainerData(int taskHandle, ItemType type, string path,
            bool withinBranch, CountDetail countDetail, bool includeTargets, bool allAppsOnly, RequestedPage page)
        {
            VerifyPcmoverControl();
            // All eight arguments are forwarded in their declared order after the check.
            return PcmoverControl.TaskGetTransferrableContainerData(taskHandle, type, path, withinBranch, countDetail, includeTargets,
                allAppsOnly, page);
        }

        UserMappings IPcmoverControl.TaskGetUserMappings(int taskHandle, bool regularUsersOnly)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskGetUserMappings(taskHandle, regularUsersOnly);
        }
        
        FinishTransferData IPcmoverControl.TaskPerformPostTransferActions(int taskHandle, bool dlmgrReboot)
        {
            VerifyPcmoverControl();
            // dlmgrReboot goes to the engine only. This wrapper does not tell the download service
            // about it.
            return PcmoverControl.TaskPerformPostTransferActions(taskHandle, dlmgrReboot);
        }
        
        bool IPcmoverControl.TaskPrepareAuthorization(int taskHandle, AuthorizationRequestData authRequest)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskPrepareAuthorization(taskHandle, authRequest);
        }


        CustomizationData IPcmoverControl.TaskRemoveRedirection(int taskHandle, ItemType type, string containerPath, string itemName, bool isContainer, bool containerAllAppsOnly)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskRemoveRedirection(taskHandle, type, containerPath, itemName, isContainer, containerAllAppsOnly);
        }

        TaskAlertData IPcmoverControl.PolicyGetInteractiveAlert(TaskAlertData.AlertType alertType)
        {
            VerifyPcmoverControl();
            return PcmoverControl.PolicyGetInteractiveAlert(alertType);
        }

        /// <summary>
        /// Public, like AddRemoteMachine and SetDirection, and gated the same way.
        /// </summary>
        public bool TaskPostAlerts(int taskHandle, TaskAlertData.AlertType alertType, TaskAlertData interactiveAlert, string statusMessage)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskPostAlerts(taskHandle, alertType, interactiveAlert, statusMessage);
        }

        CustomizationData IPcmoverControl.TaskSetUserPassword(int taskHandle, UserDetail user, string password)
        {
            VerifyPcmoverControl();
            // The password is passed straight to the engine and is not stored or traced in this
            // class.
            return PcmoverControl.TaskSetUserPassword(taskHandle, user, password);
        }

        bool IPcmoverControl.TaskSetVanPassword(int taskHandle, string password)
        {
            VerifyPcmoverControl();
            return PcmoverControl.TaskSetVanPassword(taskHandle, password);
        }

        CustomizationData IPcmoverControl.TaskSwapItemFilters(int taskHandle, ItemType type, int index1, int index2)
        {
            VerifyPcmoverControl();
            // Neither index is range-checked here, and equal indexes are forwarded as well.
            return PcmoverControl.TaskSwapItemFilters(taskHandle, type, index1, index2);
        }

        bool IPcmoverControl.TaskUploadApplicationReport(int taskHandle)
        {
            VerifyPcmoverControl();
            // The last gated engine operation. As with the rest, its result is whatever the engine
            // returns.
            return PcmoverControl.TaskUploadApplicationReport(taskHandle);
        }

        #endregion IPcmoverControl

        #region IPcmoverQuery

        /// <summary>
        /// Also State.PcmoverClient, narrowed to IPcmoverQuery, so query calls reach the same
        /// engine object as control calls.
        /// </summary>
        private IPcmoverQuery PcmoverQuery => State.PcmoverClient;

        /// <summary>
        /// Queries are not gated by controller status. Any connected session may read engine state.
        /// </summary>
        public ActivityInfo GetActivityInfo(int activityHandle)
        {
            return PcmoverQuery.GetActivityInfo(activityHandle);
        }

        public int GetActivityMachineHandle(int machineActivityHandle)
        {
            return PcmoverQuery.GetActivityMachineHandle(machineActivityHandle);
        }

        public ProgressInfo GetActivityProgressInfo(int activityHandle)
        {
            return PcmoverQuery.GetActivityProgressInfo(activityHandle);
        }

        public int GetActivityTaskHandle(int taskActivityHandle)
        {
            return PcmoverQuery.GetActivityTaskHandle(taskActivityHandle);
        }

        public int GetActivityTransferMethodHandle(int transferMethodActivityHandle)
        {
            return PcmoverQuery.GetActivityTransferMethodHandle(transferMethodActivityHandle);
        }

        public IEnumerable<int> GetActivityTransferMethodHandles(int transferMethodsActivityHandle)
        {
            // The handle list is returned as the engine gives it, with no controller check.
            return PcmoverQuery.GetActivityTransferMethodHandles(transferMethodsActivityHandle);
        }

        public IEnumerable<ActivityInfo> GetAllActivityInfo()
        {
            return PcmoverQuery.GetAllActivityInfo();
        }

        public IEnumerable<MachineData> GetAllMachineData()
        {
            return PcmoverQuery.GetAllMachineData();
        }

        public IDictionary<string, string> GetAllPublicProperties()
        {
            return PcmoverQuery.GetAllPublicProperties();
        }

        public IEnumerable<PcmTaskData> GetAllTaskData()
        {
            return PcmoverQuery.GetAllTaskData();
        }

        public IEnumerable<TransferMethodData> GetAllTransferMethodData()
        {
            return PcmoverQuery.GetAllTransferMethodData();
        }

        public AppInventoryStatus GetAppInventoryActivityStatus(int appInventoryActivityHandle)
        {
            return PcmoverQuery.GetAppInventoryActivityStatus(appInventoryActivityHandle);
        }

        public string GetDownloadManagerEndpointAddress(ServiceType serviceType)
        {
            // Asked of the engine through PcmoverClient, not of DownloadClient, so the address is
            // whatever the engine reports.
            return PcmoverQuery.GetDownloadManagerEndpointAddress(serviceType);
        }

        public ExpandSnapshotActivityParameters GetExpandSnapshotActivityParameters(int expandSnapshotActivityHandle)
        {
            return PcmoverQuery.GetExpandSnapshotActivityParameters(expandSnapshotActivityHandle);
        }

        public FileTransferMethodInfo GetFileTransferMethodInfo(int fileTransferMethodHandle)
        {
            return PcmoverQuery.GetFileTransferMethodInfo(fileTransferMethodHandle);
        }

        public IEnumerable<ReportData> GetGenerateReportsActivityData(int generateReportsActivityHandle)
        {
            return PcmoverQuery.GetGenerateReportsActivityData(generateReportsActivityHandle);
        }

        public ImageMapData GetImageTransferMethodInfo(int imageTransferMethodHandle)
        {
            return PcmoverQuery.GetImageTransferMethodInfo(imageTransferMethodHandle);
        }

        public InitPcmoverData GetInitPcmoverData()
        {
            return PcmoverQuery.GetInitPcmoverData();
        }

        public AppInventoryAmount? GetMachineAppInventoryAmount(int machineHandle)
        {
            // A null amount from the engine is returned as null.
            return PcmoverQuery.GetMachineAppInventoryAmount(machineHandle);
        }

        public MachineData GetMachineData(int machineHandle)
        {
            return PcmoverQuery.GetMachineData(machineHandle);
        }

        public IEnumerable<UserDetail> GetMachineUsers(int machineHandle)
        {
            return PcmoverQuery.GetMachineUsers(machineHandle);
        }

        public NetworkStatsData GetNetworkStats()
        {
            return PcmoverQuery.GetNetworkStats();
        }

        public NetworkTransferMethodInfo GetNetworkTransferMethodInfo(int networkTransferMethodHandle)
        {
            return PcmoverQuery.GetNetworkTransferMethodInfo(networkTransferMethodHandle);
        }

        public string GetPublicProperty(string key)
        {
            // Reads a public property with no control check. Setting one goes through the gated
            // SetPublicProperty instead.
            return PcmoverQuery.GetPublicProperty(key);
        }

        public PcmoverStatusInfo GetPcmoverStatus()
        {
            // Checked before the query so that a controller whose callbacks failed is released
            // before its status is reported. The status call still goes ahead whether or not the
            // check passed.
            ValidatePcmoverControlCallback();
            return PcmoverQuery.GetPcmoverStatus();
        }

        public Version GetPcmoverVersion()
        {
            // Like GetDownloadVersion, this runs no callback validation. Among this class's
            // members, only GetPcmoverStatus calls ValidatePcmoverControlCallback.
            return PcmoverQuery.GetPcmoverVersion();
        }

        public PcmTaskData GetTaskData(int taskHandle)
        {
            return PcmoverQuery.GetTaskData(taskHandle);
        }

        public TaskSummaryData GetTaskSummaryData(int taskHandle, bool regularUsersOnly)
        {
            return PcmoverQuery.GetTaskSummaryData(taskHandle,regularUsersOnly);
        }

        public TransferProcessResult GetTaskTransferResult(int taskHandle)
        {
            return PcmoverQuery.GetTaskTransferResult(taskHandle);
        }

        public MachineData GetThisMachine()
        {
            return PcmoverQuery.GetThisMachine();
        }

        public TransferActivityParameters GetTransferActivityParameters(int transferActivityHandle)
        {
            return PcmoverQuery.GetTransferActivityParameters(transferActivityHandle);
        }

        public TransferMethodData GetTransferMethodData(int transferMethodHandle)
        {
            return PcmoverQuery.GetTransferMethodData(transferMethodHandle);
        }

        public TransferSpeeds GetTransferSpeeds(int transferActivityHandle)
        {
            return PcmoverQuery.GetTransferSpeeds(transferActivityHandle);
        }

        public WinUpgradeTransferMethodInfo GetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle)
        {
            return PcmoverQuery.GetWinUpgradeTransferMethodInfo(winUpgradeTransferMethodHandle);
        }

        #endregion IPcmoverQuery

        #region IPcmoverMonitor

        /// <summary>
        /// The same engine object again, seen through its monitor interface.
        /// </summary>
        private IPcmoverMonitor PcmoverMonitor => State.PcmoverClient;
        /// <summary>
        /// Read through State on each access, so all sessions of this single instance share one
        /// engine monitor manager.
        /// </summary>
        public UnifiedMonitorCallbackManager PcmoverMcm => State.PcmoverMcm;

        /// <summary>
        /// The per-session monitor manager is updated first, and then the engine gets the manager's
        /// RequiredState rather than the caller's state. Because of this, the engine's callbacks
        /// reflect what the manager requires across its sessions, not just this caller's request.
        /// </summary>
        void IPcmoverMonitor.ConfigureMonitorCallbacks(CallbackState monitorCallbackState)
        {
            // Configure comes first so that the RequiredState read on the next line is taken after
            // this session's request has been recorded.
            PcmoverMcm.Configure(monitorCallbackState, CurrentSessionId, CurrentUnifiedCallback);
            // If the engine call throws, PcmoverMcm already holds this session's request when the
            // exception reaches the caller.
            PcmoverMonitor.ConfigureMonitorCallbacks(PcmoverMcm.RequiredState);
        }

        #endregion IPcmoverMonitor
    }
}
