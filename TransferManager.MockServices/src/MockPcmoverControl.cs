/*
 * Acts as the controlling side of one client session against a shared in-memory mock service. Only
 * one session at a time holds control, taken through BecomeController, and most calls with a body
 * begin with VerifyControl, which throws for any other session. Controller identity, policy text,
 * property dictionaries, transfer methods, tasks and activities all live on the shared Service
 * object and are addressed by integer handles, so every session sees the same data. The expected
 * order is BecomeController, then InitPcmoverApp, whose background thread moves the state to
 * Initialized, then creating transfer methods, fill tasks and activities whose handles feed later
 * calls. Most creation calls refuse work until IsPcmoverInitialized reports true. Bad handles and
 * wrong states mostly come back as null, false, a zero handle or a failure record rather than as
 * an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading.Tasks;
using Elretra.Pcmover.ClientEngine;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;
using Elretra.Service.Infrastructure;
using TransferManager.Infrastructure;

namespace TransferManager.MockServices
{
    public class MockPcmoverControl : MockPcmoverMonitor, IPcmoverControlConnection, IPcmoverController, IPcmoverControl
    {
        /// <summary>
        /// This session's control callback, kept so BecomeController can install it as the
        /// service-wide ControlCallback; it is also handed to the monitor base class.
        /// </summary>
        readonly IPcmoverControlCallback _controlCallback;

        /// <summary>
        /// Only records the callback; the session id, Service and IsOpen used throughout this class
        /// come from the MockPcmoverMonitor base.
        /// </summary>
        public MockPcmoverControl(MockPcmoverService pcmoverService, IPcmoverControlCallback controlCallback,
            EndpointAddress endpointAddress)
            : base(pcmoverService, controlCallback, endpointAddress)
        {
            _controlCallback = controlCallback;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        #region Control Members

        /// <summary>
        /// Hands out this object as the control interface only while the base connection reports
        /// IsOpen; after that, callers get null.
        /// </summary>
        public IPcmoverControl ControlInterface => IsOpen ? this : null;

        // IPcmoverControl interface begin
        public string HostName => Service.ThisMachine.NetName;

        /// <summary>
        /// CallerMemberName fills caller with the calling method's name, so a call to SetPolicy
        /// from a non-controller traces and throws "Attempted to call SetPolicy when not the
        /// controller". The exception is traced before it is thrown.
        /// </summary>
        void VerifyControl([CallerMemberName] string caller = "")
        {
            if (IsController())
                return;
            var ex = new UnauthorizedAccessException($"Attempted to call {caller} when not the controller");
            Ts.TraceException(ex);
            throw ex;
        }

        /// <summary>
        /// Installs this session as controller by setting the service's callback, session id and
        /// callback state together inside ControllerLock. A repeat call from the session that
        /// already holds control also returns false, because ControlCallback is then non-null.
        /// </summary>
        public bool BecomeController(CallbackState controlCallbackState)
        {
            lock (Service.ControllerLock)
            {
                // Only one session can hold control; the check is made under the lock, so of two
                // sessions that ask at once only the first gets it.
                if (Service.ControlCallback != null)
                    return false;
                // All three values are written inside the same lock as the check, so another
                // session cannot pass the null test before they are set.
                Service.ControlCallback = _controlCallback;
                Service.ControllerSession = _sessionId;
                Service.ControlCallbackState = controlCallbackState;
            }
            return true;
        }

        /// <summary>
        /// Compares the service's current controller session with this connection's own session id,
        /// and treats a null controller session as no controller.
        /// </summary>
        bool IsController()
        {
            var controllerSession = Service.ControllerSession;
            return controllerSession != null && (controllerSession == _sessionId);
        }

        /// <summary>
        /// Unlike VerifyControl, this does not throw for a non-controller; it simply does nothing,
        /// so any session may call it without effect.
        /// </summary>
        public void StopBeingController()
        {
            if (IsController())
                Service.ClearController();
        }

        /// <summary>
        /// Replaces only the callback state chosen in BecomeController; the callback and session id
        /// stay as they were.
        /// </summary>
        public void ConfigureControlCallbacks(CallbackState controlCallbackState)
        {
            VerifyControl();
            Service.ControlCallbackState = controlCallbackState;
        }

        /// <summary>
        /// Completes a pending callback reply that is identified by its handle, passing it the
        /// client's result.
        /// </summary>
        public void SendCallbackReply(int replyHandle, int result)
        {
            VerifyControl();
            // Looks up and completes the reply under the lock on the reply collection, so it
            // cannot change between lookup and SetResult.
            lock (Service.CallbackReplies)
            {
                var callbackReply = Service.CallbackReplies.Get(replyHandle);
                // If the handle yields no reply, the result is dropped and no error is raised.
                callbackReply?.SetResult(result);
            }
        }

        public TestResultData RunTest(TestParameterData p)
        {
            return null;
        }

        /// <summary>
        /// Builds the policy text page by page. A call with firstPage set replaces the stored text,
        /// and every other call appends to it. For example, "ab" with firstPage followed by "cd"
        /// leaves "abcd". If the first page is skipped and Policy is null, appending "cd" gives
        /// "cd", because string concatenation treats null as empty.
        /// </summary>
        public bool SetPolicy(string p, int fullSize, bool firstPage, bool lastPage)
        {
            VerifyControl();
            if (firstPage)
                Service.Policy = p;
            else
                Service.Policy += p;
            return true;
        }

        /// <summary>
        /// Returns one page of the stored policy text. A missing policy gives an empty string.
        /// </summary>
        public string GetPolicy(RequestedPage page)
        {
            VerifyControl();
            if (Service.Policy == null)
                return string.Empty;
            var length = Service.Policy.Length;
            // A start index at or past the end yields an empty string instead of letting Substring
            // throw.
            if (page.StartIndex >= length)
                return string.Empty;
            // The count is clipped to what remains. For example, with a length of 10, StartIndex 8
            // and MaxCount 5, the count is Math.Min(2, 5) = 2, so characters 8 and 9 come back.
            var count = Math.Min(length - page.StartIndex, page.MaxCount);
            return Service.Policy.Substring(page.StartIndex, count);
        }

        /// <summary>
        /// When the state allows initialization, this sets Initializing at once and returns that
        /// value while a separate thread finishes. Otherwise it returns the current state unchanged
        /// and starts nothing, so the caller watches the state to learn when Initialized is
        /// reached.
        /// </summary>
        public PcmoverState InitPcmoverApp(InitPcmoverData data)
        {
            VerifyControl();
            var state = Service.State;
            if (state.CanInitialize())
            {
                Service.State = PcmoverState.Initializing;
                state = Service.State;
                // Do this initialization asynchronously to emulate the normal pcmload process and to prevent
                // blocking the caller on Initialize, which happens whenever the app activates
                var t = new System.Threading.Thread(() => {
                    Init(data);
                });
                // The worker thread is explicitly put in the multithreaded apartment before it
                // starts; SetApartmentState has to be called before Start.
                t.SetApartmentState(System.Threading.ApartmentState.MTA);
                t.Start();
            }

            return state;
        }

        /// <summary>
        /// Runs on the initialization thread. When IsPcmoverInitialized already holds, it only
        /// restores the Initialized state. Otherwise it stores the init data before flipping the
        /// state, so anything reacting to Initialized can already read InitData.
        /// </summary>
        void Init(InitPcmoverData data)
        {
            if (IsPcmoverInitialized)
            {
                Service.State = PcmoverState.Initialized;
                return;
            }

            Service.InitData = data;
            Service.State = PcmoverState.Initialized;
        }

        /// <summary>
        /// Moves an eligible state to Uninitializing, refreshes every pending callback reply, and
        /// queues the cleanup on the thread pool. If the state does not allow shutdown, nothing
        /// changes and the current state is returned.
        /// </summary>
        public PcmoverState ShutdownPcmoverApp(bool terminateService)
        {
            VerifyControl();
            Ts.TraceCaller("Shutdown requested by client");
            if (Service.State.CanShutdown())
            {
                Service.State = PcmoverState.Uninitializing;

                // Each outstanding callback reply is refreshed before cleanup begins, while the
                // state already reads Uninitializing.
                Service.CallbackReplies.CallForEach(reply => reply.Refresh());

                // Do pcmover shutdown, in case of pcmload, outside the scope of dispatching the web service's shutdown call
                Task.Run(() =>
                {
                    try
                    {
                        CleanupPcmover();
                    }
                    catch (Exception ex)
                    {
                        Ts.TraceException(ex);
                        // When cleanup throws, the state goes back to Initialized or Idle
                        // according to IsPcmoverInitialized, so it does not stay stuck at
                        // Uninitializing.
                        Service.State = IsPcmoverInitialized ? PcmoverState.Initialized : PcmoverState.Idle;
                    }
                });
            }

            // This is read after the cleanup task is queued, so it may already reflect the
            // background work rather than the Uninitializing value set above.
            return Service.State;
        }

        /// <summary>
        /// Sets Uninitializing again and frees the service objects. It assigns no end state itself;
        /// only the failure path in ShutdownPcmoverApp sets one from here.
        /// </summary>
        void CleanupPcmover()
        {
            Service.State = PcmoverState.Uninitializing;
            Service.FreePcmoverObjects();
        }

        /// <summary>
        /// Returns a snapshot copy made under the lock, so the caller can enumerate it freely, and
        /// later changes to the service's properties do not show in it.
        /// </summary>
        public IDictionary<string, string> GetAllControllerProperties()
        {
            VerifyControl();
            lock (Service.ControllerProperties)
                return new Dictionary<string, string>(Service.ControllerProperties);
        }

        /// <summary>
        /// A null key returns null without taking the lock. A key that is absent also returns null,
        /// because TryGetValue leaves value at its default.
        /// </summary>
        public string GetControllerProperty(string key)
        {
            VerifyControl();
            string value = null;
            if (key != null)
                lock (Service.ControllerProperties)
                    Service.ControllerProperties.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// A null key is ignored. A null value deletes the entry, and any other value adds or
        /// overwrites it, so clients have no way to store null as a value.
        /// </summary>
        public void SetControllerProperty(string key, string value)
        {
            VerifyControl();
            if (key == null) return;
            lock (Service.ControllerProperties)
            {
                if (value == null)
                    Service.ControllerProperties.Remove(key);
                else
                    Service.ControllerProperties[key] = value;
            }
        }

        /// <summary>
        /// Works like SetControllerProperty on the public dictionary, then tells monitors of the
        /// change.
        /// </summary>
        public void SetPublicProperty(string key, string value)
        {
            VerifyControl();
            if (key == null) return;

            lock (Service.PublicProperties)
            {
                if (value == null)
                    Service.PublicProperties.Remove(key);
                else
                    Service.PublicProperties[key] = value;
            }

            // Send the PublicPropertyChanged message to all monitors, even those that aren't really monitors.
            Service.CallMonitorCallbacks(cb => cb.PublicPropertyChanged(key, value));
        }

        /// <summary>
        /// Controller properties are cleared without any notification. Public properties are copied
        /// and cleared under their lock, and then each removed key is announced separately.
        /// </summary>
        public void ClearAllProperties()
        {
            VerifyControl();
            lock (Service.ControllerProperties)
                Service.ControllerProperties.Clear();

            IEnumerable<KeyValuePair<string, string>> clearedProperties;
            lock (Service.PublicProperties)
            {
                // The snapshot taken before Clear lists which keys to announce. For example, a
                // dictionary of {a:1, b:2} produces two notifications, (a, null) and (b, null); an
                // empty one produces none.
                clearedProperties = new Dictionary<string, string>(Service.PublicProperties);
                Service.PublicProperties.Clear();
            }

            // See comment under SetPublicProperty above; a null value tells of the removal.
            foreach (var pair in clearedProperties)
                Service.CallMonitorCallbacks(cb => cb.PublicPropertyChanged(pair.Key, null));
        }

        /// <summary>
        /// Stores both culture parts on the service as given, without checking them.
        /// </summary>
        public void SetProductCulture(string language, string country)
        {
            VerifyControl();
            Service.Language = language;
            Service.Country = country;
        }

        /// <summary>
        /// Returns a fresh PolicyData with default contents on every call.
        /// </summary>
        public PolicyData GetPolicyData()
        {
            VerifyControl();
            return new PolicyData();
        }

        public SerialNumberInfo GetSerialNumberInfo(string serialNumber)
        {
            throw new NotImplementedException();
        }

        public uint CreateCertificate(string serialNumber, string email, string caServer)
        {
            throw new NotImplementedException();
        }

        public string GetDefaultCertificateName()
        {
            return null;
        }

        /// <summary>
        /// Returns null before initialization; afterwards it reports a check that was performed,
        /// with only Checked set.
        /// </summary>
        public AppUpdateData CheckForUpdate()
        {
            VerifyControl();
            if (!IsPcmoverInitialized)
                return null;
            return new AppUpdateData { Checked = true };
        }

        public bool ApplyDataUpdate()
        {
            throw new NotImplementedException();
        }

        public void SetEngineLogData(EngineLogData data)
        {
            throw new NotImplementedException();
        }

        public EngineLogData GetEngineLogData()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// new DateTime() equals DateTime.MinValue, the value callers receive as the undo time.
        /// </summary>
        public DateTime GetUndoTime()
        {
            VerifyControl();
            return new DateTime();
        }

        public string GetWindowsOld()
        {
            VerifyControl();
            return null;
        }

        /// <summary>
        /// Distinguishes not-initialized, which gives null, from initialized with no products,
        /// which gives an empty SecurityProductsData.
        /// </summary>
        public SecurityProductsData GetSecurityProducts()
        {
            VerifyControl();
            if (!IsPcmoverInitialized)
                return null;
            return new SecurityProductsData();
        }

        /// <summary>
        /// Accepts either value of suspend and reports success without changing anything.
        /// </summary>
        public bool SuspendSleep(bool suspend)
        {
            VerifyControl();
            return true;
        }

        public bool Reboot(uint delay)
        {
            return false;
        }

        public bool SetProxyAuth(string proxy, string username, string Password)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<NetworkInfo> GetNetworkInfos()
        {
            throw new NotImplementedException();
        }

        public RebootPendingReasons CheckRebootPending()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The result is simply whether IsPcmoverInitialized holds, after the controller check.
        /// </summary>
        public bool LaunchStartupAutoRun()
        {
            VerifyControl();
            if (!IsPcmoverInitialized)
                return false;
            return true;
        }

        public bool MarkUserDeferredComplete(string userName, string userSid)
        {
            throw new NotImplementedException();
        }

        // IPcmoverControl interface end

        // IPcmoverQuery interface begin
        public bool DeleteMachine(int machineHandle)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Missing parameters give null. Otherwise the category list is always empty, whatever
        /// machine handle is passed.
        /// </summary>
        public IEnumerable<CategoryDefinition> MachineGetCategories(int machineHandle,
            CategoryParameters categoryParameters, RequestedPage page)
        {
            VerifyControl();
            if (categoryParameters == null || page == null)
            {
                Ts.TraceCaller("Invalid parameters");
                return null;
            }

            var list = new List<CategoryDefinition>();
            return list;
        }

        /// <summary>
        /// Returns null for an unknown machine; any known machine reports the same single drive.
        /// </summary>
        public IEnumerable<DriveSpaceData> MachineGetDriveSpace(int machineHandle)
        {
            VerifyControl();
            var m = GetServiceMachine(machineHandle);
            if (m == null)
            {
                Ts.TraceCaller($"Invalid machine handle: {machineHandle}");
                return null;
            }

            // Uses a decimal terabyte of 10^12 bytes, so the drive reports 2,000,000,000,000 bytes
            // in total and 1,000,000,000,000 free.
            const ulong terabyte = 1000000000000;
            return new List<DriveSpaceData>
                {new DriveSpaceData {Drive = @"C:\", TotalBytes = 2*terabyte, FreeBytes = terabyte}};
        }

        public MachineDriveInfo MachineGetDriveInfo(int machineHandle)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A machine handle that resolves gives an empty application list; one that does not gives
        /// null.
        /// </summary>
        public IEnumerable<ApplicationData> MachineGetApplications(int machineHandle,
            GetApplicationsParameters parameters, RequestedPage page)
        {
            VerifyControl();
            var m = GetServiceMachine(machineHandle);
            if (m == null)
            {
                Ts.TraceCaller($"Invalid machine: {machineHandle}");
                return null;
            }

            return new List<ApplicationData>();
        }

        /// <summary>
        /// Handles machine lookup the same way as MachineGetApplications, and the list is always
        /// empty when the machine is found.
        /// </summary>
        public IEnumerable<ApplicationData> MachineGetMicrosoftOfficeTrialApps(int machineHandle,
            GetApplicationsParameters parameters)
        {
            VerifyControl();
            var m = GetServiceMachine(machineHandle);
            if (m == null)
            {
                Ts.TraceCaller($"Invalid machine: {machineHandle}");
                return null;
            }

            return new List<ApplicationData>();
        }

        /// <summary>
        /// Before initialization no connection policy method is offered; afterwards only Discover
        /// is.
        /// </summary>
        public ConnectionPolicyMethods GetConnectionPolicyMethods()
        {
            VerifyControl();
            if (!IsPcmoverInitialized)
                return ConnectionPolicyMethods.None;
            return ConnectionPolicyMethods.Discover;
        }
        // IPcmoverQuery interface end

        #region ServiceTransferMethodData

        int AddServiceTransferMethod(ServiceTransferMethodData stm)
        {
            // Registers a transfer method and returns the handle assigned by the TransferMethods
            // collection. A null argument returns 0, the same value other methods use to mean no
            // handle.
            if (stm == null)
                return 0;
            // The handle is written back onto the data object before monitors are notified, so the
            // Created notification carries it.
            stm.Handle = Service.TransferMethods.Add(stm);
            Service.NotifyServiceTransferMethodChanged(stm, MonitorChangeType.Created);
            return stm.Handle;
        }

        /// <summary>
        /// Returns 0 before initialization. Network creates a method with null info, and Ssl
        /// creates one whose info has bSecure set. Any other type throws NotImplementedException to
        /// the caller, because this switch is outside any try block.
        /// </summary>
        public int CreateTransferMethod(TransferMethodType tm)
        {
            VerifyControl();
            if (!IsPcmoverInitialized)
                return 0;
            ServiceTransferMethodData stm = null;
            switch (tm)
            {
                case TransferMethodType.Network:
                    stm = new ServiceNetworkTransferMethodData(null);
                    break;
                case TransferMethodType.Ssl:
                    stm = new ServiceNetworkTransferMethodData(new NetworkTransferMethodInfo { bSecure = true });
                    break;
                default:
                    throw new NotImplementedException();
            }
            if (stm == null)
            {
                Ts.TraceCaller($"Unable to create {tm}");
                return 0;
            }
            // The requested type is stamped on after construction, which lets the same
            // ServiceNetworkTransferMethodData class serve both Network and Ssl.
            stm.TransferMethodType = tm;
            AddServiceTransferMethod(stm);
            return stm.Handle;
        }

        /// <summary>
        /// Returns null before initialization; afterwards Network is the only type offered for
        /// discovery.
        /// </summary>
        public IEnumerable<TransferMethodType> GetDiscoveryTransferMethods()
        {
            VerifyControl();
            if (!IsPcmoverInitialized)
                return null;
            return new List<TransferMethodType> { TransferMethodType.Network };
        }

        public bool DeleteTransferMethod(int transferMethodHandle)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The as cast gives null for an unknown handle and also for a handle of a non-network
        /// method, so both cases return false.
        /// </summary>
        public bool SetNetworkTransferMethodInfo(int networkTransferMethodHandle, NetworkTransferMethodInfo info)
        {
            VerifyControl();
            var stm = GetServiceTransferMethod(networkTransferMethodHandle) as ServiceNetworkTransferMethodData;
            if (stm == null)
            {
                Ts.TraceCaller($"Invalid network transfer method handle {networkTransferMethodHandle}");
                return false;
            }
            // The info object is replaced as a whole. Passing info with bSecure false makes even
            // an Ssl-created method report as not secure in GetSslInfo.
            stm.NetworkTransferMethod = info;
            return true;
        }

        /// <summary>
        /// Returns null for a handle that is not a network method. Otherwise it builds the security
        /// state from the stored bSecure flag.
        /// </summary>
        public SslInfo GetSslInfo(int networkTransferMethodHandle)
        {
            VerifyControl();
            var stm = GetServiceTransferMethod(networkTransferMethodHandle) as ServiceNetworkTransferMethodData;
            if (stm == null)
            {
                Ts.TraceCaller($"Invalid network transfer method handle {networkTransferMethodHandle}");
                return null;
            }

            // A plain Network method is created with null info until SetNetworkTransferMethodInfo
            // is called, and is not secure.
            var currentSslInfo = new SslInfo {IsSecure = stm.NetworkTransferMethod?.bSecure == true, State = SSLState.None};
            // For a secure method the state becomes Init, the certificate counts as valid, and
            // PeerCertificate is an eight-byte zero-filled array; a non-secure method keeps the
            // None state and default certificate fields.
            if (currentSslInfo.IsSecure)
            {
                currentSslInfo.State = SSLState.Init;
                currentSslInfo.IsCertificateValid = true;
                currentSslInfo.PeerCertificate = new byte[8];
            }

            return currentSslInfo;
        }

        public SslInfo GetLocalSslInfo()
        {
            throw new NotImplementedException();
        }

        public bool SetImageTransferMethodInfo(int imageTransferMethodHandle, ImageMapData imageMapData)
        {
            throw new NotImplementedException();
        }

        public bool SetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle,
            WinUpgradeTransferMethodInfo info)
        {
            throw new NotImplementedException();
        }

        public bool SetFileTransferMethodInfo(int fileTransferMethodHandle, FileTransferMethodInfo info)
        {
            throw new NotImplementedException();
        }

        public bool RefreshNetworkAdapters()
        {
            throw new NotImplementedException();
        }

        public uint GetValidNetworkAdapterCount()
        {
            throw new NotImplementedException();
        }
        #endregion ServiceTransferMethodData

        #region ServiceActivity

        /// <summary>
        /// An unknown handle gives null. Only an activity in the Ready state is started, so calling
        /// again on a running or finished activity returns its current info without restarting it.
        /// </summary>
        public ActivityInfo StartActivity(int activityHandle)
        {
            VerifyControl();

            var activity = Service.Activities.Get(activityHandle);
            if (activity == null)
                return null;

            if (activity.Info.State == ActivityState.Ready)
                activity.Start();

            return activity.Info;
        }

        public ActivityInfo StopActivity(int activityHandle)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The activity is stopped before it is removed from the collection. If the removal fails,
        /// false is returned with the activity already stopped, and no Deleted notification is
        /// sent.
        /// </summary>
        public bool DeleteActivity(int activityHandle)
        {
            VerifyControl();
            var activity = Service.Activities.Get(activityHandle);
            if (activity == null)
                return false;
            activity.Stop();
            if (!Service.Activities.Delete(activityHandle))
                return false;
            Service.NotifyActivityChanged(activity, MonitorChangeType.Deleted);
            return true;
        }

        /// <summary>
        /// Builds the failure record that the Create*Activity methods return instead of throwing. A
        /// zero handle and the Invalid state mark it as failed, the reason enum is stored as its
        /// int value, and the failure is traced.
        /// </summary>
        ActivityInfo NewCreationFailedActivityInfo(ActivityType type, CreationFailedReason reason,
            string message = null)
        {
            Ts.TraceInformation($"CreateActivity failure for activity {type}: {reason}, {message ?? ""}");
            return new ActivityInfo
            {
                Handle = 0,
                Type = type,
                State = ActivityState.Invalid,
                FailureReason = (int) reason,
                Message = message
            };
        }

        /// <summary>
        /// Turns an exception raised while building an activity into a failure record with the
        /// Exception reason and the exception's message.
        /// </summary>
        ActivityInfo NewCreationExceptionActivityInfo(ActivityType type, Exception ex) =>
            NewCreationFailedActivityInfo(type, CreationFailedReason.Exception, ex.Message);


        /// <summary>
        /// The handle from Activities.Add is written into the activity's info before the Created
        /// notification, so monitors and the returned Info both carry it.
        /// </summary>
        void AddActivity(ServiceActivity activity)
        {
            activity.Info.Handle = Service.Activities.Add(activity);
            Service.NotifyActivityChanged(activity, MonitorChangeType.Created);
        }

        /// <summary>
        /// Checks run in this order: initialization, machine handle, then an existing inventory for
        /// the same machine. Only the first failing check is reported.
        /// </summary>
        public ActivityInfo CreateAppInventoryActivity(int machineHandle, AppInventoryAmount amount)
        {
            VerifyControl();
            var type = ActivityType.AppInventory;
            if (!IsPcmoverInitialized)
                return NewCreationFailedActivityInfo(type, CreationFailedReason.NotInitialized);

            var machine = GetServiceMachine(machineHandle);
            if (machine == null)
                return NewCreationFailedActivityInfo(type, CreationFailedReason.BadArgument,
                    "CreateAppInventoryActivity invalid machine handle");

            var machineId = machine.NetName;
            // An inventory activity is matched by the machine's NetName, so two machines can each
            // have one running at once, but a second request for the same machine returns InUse.
            var found = Service.Activities.Find(activity =>
                activity.Info.Type == ActivityType.AppInventory &&
                activity is AppInventoryServiceActivity asActivity &&
                machineId == asActivity.ActivityServiceMachine.NetName);
            if (found != null)
                return NewCreationFailedActivityInfo(type, CreationFailedReason.InUse);

            try
            {
                var appInventoryActivity = new AppInventoryServiceActivity(Service, machine, amount);
                AddActivity(appInventoryActivity);
                return appInventoryActivity.Info;
            }
            catch (Exception ex)
            {
                return NewCreationExceptionActivityInfo(type, ex);
            }
        }

        /// <summary>
        /// Returns false when the handle is unknown or belongs to some other kind of activity;
        /// otherwise it only replaces the amount held on the activity.
        /// </summary>
        public bool ConfigureAppInventoryActivity(int appInventoryActivityHandle, AppInventoryAmount amount)
        {
            VerifyControl();
            var activity = Service.Activities.Get(appInventoryActivityHandle) as AppInventoryServiceActivity;
            if (activity == null)
                return false;
            activity.AmountToDo = amount;
            return true;
        }

        /// <summary>
        /// Only one discovery activity may exist at a time. Every listed handle must resolve to a
        /// network transfer method.
        /// </summary>
        public ActivityInfo CreateDiscoveryActivity(IEnumerable<int> transferMethodHandles, int timeout,
            string discoveryId)
        {
            VerifyControl();
            var type = ActivityType.Discovery;
            if (!IsPcmoverInitialized)
                return NewCreationFailedActivityInfo(type, CreationFailedReason.NotInitialized);
            if (Service.FindActivity(ActivityType.Discovery) != null)
                return NewCreationFailedActivityInfo(type, CreationFailedReason.InUse);
            if (transferMethodHandles == null)
                return NewCreationFailedActivityInfo(type, CreationFailedReason.BadArgument,
                    "Invalid transfer method handle list for CreateDiscoveryActivity");

            var tms = new List<ServiceTransferMethodData>();
            // Validation stops at the first bad handle and nothing is created. For example, [1,
            // 2], where handle 2 is a file method, returns BadArgument for the network-only rule.
            // An empty list passes these checks and goes straight to the constructor.
            foreach (var tmHandle in transferMethodHandles)
            {
                var tm = GetServiceTransferMethod(tmHandle);
                if (tm == null)
                    return NewCreationFailedActivityInfo(type, CreationFailedReason.BadArgument,
                        $"Invalid transfer method handle {tmHandle} passed into CreateDiscoveryActivity");
                if (tm is ServiceNetworkTransferMethodData == false)
                    return NewCreationFailedActivityInfo(type, CreationFailedReason.BadArgument,
                        "CreateDiscoveryActivity can only accept Network transfer method handles");

                tms.Add(tm);
            }

            try
            {
                var discoveryActivity = new DiscoveryServiceActivity(Service, tms, timeout, discoveryId);
                AddActivity(discoveryActivity);
                return discoveryActivity.Info;
            } catch (Exception ex)
            {
                return NewCreationExceptionActivityInfo(type, ex);
            }
        }

        public IEnumerable<ConnectableMachine> GetConnectableMachines(int discoveryActivityHandle)
        {
            throw new NotImplementedException();
        }

        public ActivityInfo CreateSaveSnapshotActivity(int fileTransferMethodHandle, int machineHandle)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The transfer method's type decides which activity to build. Network, Ssl and SmartSync
        /// build a GetSnapshotServiceActivity, and any type not named here returns BadArgument.
        /// </summary>
        public ActivityInfo CreateGetSnapshotActivity(int transferMethodHandle)
        {
            VerifyControl();
            var type = ActivityType.GetSnapshot;
            if (!IsPcmoverInitialized)
                return NewCreationFailedActivityInfo(type, CreationFailedReason.NotInitialized);

            try
            {
                var tm = GetServiceTransferMethod(transferMethodHandle);
                if (tm == null)
                    return NewCreationFailedActivityInfo(type, CreationFailedReason.BadArgument,
                        $"Invalid transfer method handle {transferMethodHandle} in CreateGetSnapshotActivity");

                ServiceActivity saActivity = null;
                // The exceptions thrown for TCP, WAN and Image fall inside the try block, so the
                // caller receives an Exception failure record rather than a thrown exception.
                if (tm.TransferMethodType == TransferMethodType.TCP ||
                    tm.TransferMethodType == TransferMethodType.WAN)
                {
                    throw new NotImplementedException();
                }
                else if (tm.TransferMethodType == TransferMethodType.Image)
                {
                    throw new NotImplementedException();
                }
                else if (tm.TransferMethodType == TransferMethodType.Network ||
                         tm.TransferMethodType == TransferMethodType.Ssl ||
                         tm.TransferMethodType == TransferMethodType.SmartSync)
                {
                    saActivity = new GetSnapshotServiceActivity(Service, tm);
                }
                else
                {
                    return NewCreationFailedActivityInfo(type, CreationFailedReason.BadArgument,
                        "Invalid transfer method type passed to CreateGetSnapshotActivity");
                }

                AddActivity(saActivity);
                return saActivity.Info;
            }
            catch (Exception ex)
            {
                return NewCreationExceptionActivityInfo(type, ex);
            }
        }

        /// <summary>
        /// The handle must name an existing task of the Fill type; any other task type counts as a
        /// bad argument.
        /// </summary>
        public ActivityInfo CreateBuildChangeListsActivity(int fillTaskHandle)
        {
            VerifyControl();
            var type = ActivityType.BuildChangeLists;
            if (!IsPcmoverInitialized)
                return NewCreationFailedActivityInfo(type, CreationFailedReason.NotInitialized);

            var task = GetServiceTask(fillTaskHandle);
            if (task == null || task.TaskType != PcmTaskType.Fill)
                return NewCreationFailedActivityInfo(type, CreationFailedReason.BadArgument,
                    $"CreateBuildChangeListsActivity invalid fill task handle: {fillTaskHandle}");

            try
            {
                var buildChangeListsActivity = new BuildChangeListsServiceActivity(Service, task);
                AddActivity(buildChangeListsActivity);
                return buildChangeListsActivity.Info;
            }
            catch (Exception ex)
            {
                return NewCreationExceptionActivityInfo(type, ex);
            }
        }

        public ActivityInfo CreateSaveMovingVanActivity(int fileTransferMethodHandle, int fillTaskHandle)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Every type except Image must come with a valid fill task, so for Image the task passed
        /// on stays null.
        /// </summary>
        public ActivityInfo CreateTransferActivity(TransferActivityParameters transferActivityParameters)
        {
            VerifyControl();
            var type = ActivityType.Transfer;
            if (!IsPcmoverInitialized)
                return NewCreationFailedActivityInfo(type, CreationFailedReason.NotInitialized);
            if (transferActivityParameters == null)
                return NewCreationFailedActivityInfo(type, CreationFailedReason.BadArgument,
                    "TransferActivityParameters are null");

            var tm = GetServiceTransferMethod(transferActivityParameters.TransferMethodHandle);
            if (tm == null)
                return NewCreationFailedActivityInfo(type, CreationFailedReason.BadArgument,
                    $"Invalid transfer method handle {transferActivityParameters.TransferMethodHandle} in CreateTransferActivity");

            ServiceTask task = null;
            if (tm.TransferMethodType != TransferMethodType.Image)
            {
                // no activity fill task for image transfer
                task = GetServiceTask(transferActivityParameters.FillTaskHandle);
                if (task == null || task.TaskType != PcmTaskType.Fill)
                    return NewCreationFailedActivityInfo(type, CreationFailedReason.BadArgument,
                        $"CreateTransferActivity invalid fill task handle: {transferActivityParameters.FillTaskHandle}");
            }

            try
            {
                ServiceActivity transferActivity = null;
                // TCP and Image throw inside the try block and come back as Exception failure
                // records. WAN is not listed, so it reaches the final else and returns
                // BadArgument.
                if (tm.TransferMethodType == TransferMethodType.TCP)
                {
                    throw new NotImplementedException();
                }
                else if (tm.TransferMethodType == TransferMethodType.Image)
                {
                    throw new NotImplementedException();
                }
                else if (tm.TransferMethodType == TransferMethodType.Network ||
                         tm.TransferMethodType == TransferMethodType.Ssl ||
                         tm.TransferMethodType == TransferMethodType.SmartSync)
                {
                    transferActivity = new TransferServiceActivity(Service, tm, task,
                        transferActivityParameters.AllowUndo);
                }
                else
                {
                    return NewCreationFailedActivityInfo(type, CreationFailedReason.BadArgument,
                        "Invalid CreateTransferActivity transfer method");
                }

                AddActivity(transferActivity);
                return transferActivity.Info;
            } catch (Exception ex)
            {
                return NewCreationExceptionActivityInfo(type, ex);
            }
        }

        /// <summary>
        /// Only one listen activity may exist at a time, and each listed handle must resolve to a
        /// network transfer method.
        /// </summary>
        public ActivityInfo CreateListenActivity(IEnumerable<int> transferMethodHandles, string discoveryId)
        {
            VerifyControl();
            var type = ActivityType.Listen;
            if (!IsPcmoverInitialized)
                return NewCreationFailedActivityInfo(type, CreationFailedReason.NotInitialized);
            if (Service.FindActivity(ActivityType.Listen) != null)
                return NewCreationFailedActivityInfo(type, CreationFailedReason.InUse);

            var tms = new List<ServiceTransferMethodData>();
            try
            {
                // The loop sits inside the try block, so a null handle list makes foreach throw
                // and comes back as an Exception failure record rather than BadArgument.
                foreach (var tmHandle in transferMethodHandles)
                {
                    var tm = GetServiceTransferMethod(tmHandle);
                    if (tm == null)
                        return NewCreationFailedActivityInfo(type, CreationFailedReason.BadArgument,
                            $"Invalid transfer method handle {tmHandle} in CreateListenActivity");
                    if (tm is ServiceNetworkTransferMethodData == false)
                        return NewCreationFailedActivityInfo(type, CreationFailedReason.BadArgument,
                            "CreateListenActivity transfer method must be Network or SSL");

                    tms.Add(tm);
                }

                var listenActivity = new ListenServiceActivity(Service, tms);
                AddActivity(listenActivity);
                return listenActivity.Info;
            } catch (Exception ex)
            {
                tms.Clear();
                return NewCreationExceptionActivityInfo(type, ex);
            }
        }

        public ActivityInfo CreateUndoActivity()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Checks initialization, then the parameter object, then its machine handle, and only
        /// after that builds the activity from the parameter fields.
        /// </summary>
        public ActivityInfo CreateExpandSnapshotActivity(ExpandSnapshotActivityParameters esaParameters)
        {
            VerifyControl();
            const ActivityType type = ActivityType.ExpandSnapshot;
            if (!IsPcmoverInitialized)
                return NewCreationFailedActivityInfo(type, CreationFailedReason.NotInitialized);
            if (esaParameters == null)
                return NewCreationFailedActivityInfo(type, CreationFailedReason.BadArgument,
                    "No ExpandSnapshotActivityParameters");

            var machine = GetServiceMachine(esaParameters.MachineHandle);
            if (machine == null)
                return NewCreationFailedActivityInfo(type, CreationFailedReason.BadArgument,
                    "CreateExpandSnapshotActivity invalid machine handle");

            try
            {
                var expandSnapshotActivity = new ExpandSnapshotServiceActivity(Service, esaParameters.ItemType,
                    esaParameters.RegularUsersOnly, esaParameters.ExpandGlobalCategories, machine);
                AddActivity(expandSnapshotActivity);
                return expandSnapshotActivity.Info;
            }
            catch (Exception ex)
            {
                return NewCreationExceptionActivityInfo(type, ex);
            }
        }

        public ActivityInfo CreateGenerateReportsActivity(int taskHandle, IEnumerable<ReportData> reports)
        {
            throw new NotImplementedException();
        }

        public ActivityInfo CreateLoadMovingJournalActivity(int transferMethodHandle)
        {
            throw new NotImplementedException();
        }
        #endregion ServiceActivity

        #region ServiceTask
        /// <summary>
        /// Passes the caller name through explicitly, so when this is called from FillTaskError the
        /// trace names the original public method rather than FillTaskError.
        /// </summary>
        internal void TraceCallerError(string msg, [CallerMemberName] string caller = "") =>
            Ts.TraceCaller(TraceEventType.Error, msg, caller);

        /// <summary>
        /// Traces the message as an error under the caller's name, for example CreateFillTask, and
        /// wraps the result code and message in the failure form of FillTaskData.
        /// </summary>
        FillTaskData FillTaskError(FillTaskResult fillTaskResult, string message, [CallerMemberName] string caller = "")
        {
            TraceCallerError(message, caller);
            return new FillTaskData(fillTaskResult, message);
        }

        /// <summary>
        /// On success the result carries only the new task's handle, using the one-argument
        /// FillTaskData constructor.
        /// </summary>
        public FillTaskData CreateFillTask(int oldMachineHandle, int newMachineHandle, int transferMethodHandle,
            string selectionRoots)
        {
            VerifyControl();
            if (!IsPcmoverInitialized)
                return FillTaskError(FillTaskResult.NoProduct, "PCmover not initialized");
            // Equal handles are refused only when they are non-zero. For example, 3 and 3 give
            // SelfTransferNotEnabled, while 0 and 0 pass on to the machine lookup below.
            if (oldMachineHandle == newMachineHandle &&
                newMachineHandle != 0)
                return FillTaskError(FillTaskResult.SelfTransferNotEnabled, "Self transfer not enabled");
            var oldSm = GetServiceMachine(oldMachineHandle);
            var newSm = GetServiceMachine(newMachineHandle);
            if (oldSm == null || newSm == null)
                return FillTaskError(FillTaskResult.BadMachine,
                    $"Invalid machine handle, {oldMachineHandle} or {newMachineHandle}");

            // The transfer method is stored on the task exactly as it is looked up.
            var tm = GetServiceTransferMethod(transferMethodHandle);

            var task = new ServiceTask {SrcServiceMachine = oldSm, DstServiceMachine = newSm, TaskType = PcmTaskType.Fill, TransferMethod = tm};
            // AddServiceTask assigns task.Handle, which is read on the next line.
            Service.AddServiceTask(task);
            return new FillTaskData(task.Handle);
        }

        /// <summary>
        /// Passes the handle to the service's deletion routine and returns its result.
        /// </summary>
        public bool DeleteTask(int taskHandle)
        {
            VerifyControl();
            return Service.DoDeleteTask(taskHandle);
        }

        // Handle FILL tasks
        public MigrationItemsOption? TaskGetMigrationItems(int fillTaskHandle)
        {
            VerifyControl();
            var task = GetServiceTask(fillTaskHandle);
            if (task == null || task.TaskType != PcmTaskType.Fill)
            {
                Ts.TraceCaller($"Invalid task handle: {fillTaskHandle}");
                return null;
            }

            return MigrationItemsOption.All;
        }

        public CustomizationData TaskChangeMigrationItems(int fillTaskHandle, MigrationItemsOption items)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns a settings object with an empty group list for any valid fill task.
        /// </summary>
        public MiscSettingsData TaskGetMiscSettings(int fillTaskHandle, string uiCultureName)
        {
            VerifyControl();
            var task = GetServiceTask(fillTaskHandle);
            if (task == null || task.TaskType != PcmTaskType.Fill)
            {
                Ts.TraceCaller($"Invalid task handle: {fillTaskHandle}");
                return null;
            }

            return new MiscSettingsData
            {
                Groups = new List<MiscSettingsGroupData>()
            };
        }

        public CustomizationData TaskChangeMiscSetting(int fillTaskHandle, MiscSettingData setting)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Null parameters are rejected before the task is looked up. A task of any type then
        /// yields an empty list.
        /// </summary>
        public IEnumerable<ApplicationData> TaskGetApplications(int taskHandle, GetApplicationsParameters p,
            RequestedPage page)
        {
            VerifyControl();
            if (p == null || page == null)
            {
                Ts.TraceCaller("Invalid parameters");
                return null;
            }

            var task = GetServiceTask(taskHandle);
            if (task == null)
            {
                Ts.TraceCaller($"Invalid taskHandle: {taskHandle}");
                return null;
            }

            var list = new List<ApplicationData>();
            return list;
        }

        public ApplicationData TaskGetApplicationData(int taskHandle, ulong applicationId)
        {
            throw new NotImplementedException();
        }

        public CustomizationData TaskChangeApplicationData(int taskHandle, ApplicationData data)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Accepts a task of any type and returns empty mappings; regularUsersOnly makes no
        /// difference to the result.
        /// </summary>
        public UserMappings TaskGetUserMappings(int taskHandle, bool regularUsersOnly)
        {
            VerifyControl();
            var task = GetServiceTask(taskHandle);
            if (task == null)
            {
                Ts.TraceCaller($"Invalid taskHandle: {taskHandle}");
                return null;
            }

            return new UserMappings();
        }

        public CustomizationData TaskChangeUserMapping(int taskHandle, UserMapping userMapping)
        {
            throw new NotImplementedException();
        }

        public CustomizationData TaskSetUserPassword(int taskHandle, UserDetail user, string password)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Accepts a task of any type and returns a default DriveData.
        /// </summary>
        public DriveData TaskGetDriveData(int taskHandle)
        {
            VerifyControl();
            var task = GetServiceTask(taskHandle);
            if (task == null)
            {
                Ts.TraceCaller($"Invalid taskHandle: {taskHandle}");
                return null;
            }

            return new DriveData();
        }

        public CustomizationData TaskChangeDriveMapping(int taskHandle, DrivePair drivePair)
        {
            throw new NotImplementedException();
        }

        public TransferrableContainerData TaskGetTransferrableContainerData(int taskHandle, ItemType type, string path,
            bool withinBranch, CountDetail countDetail, bool includeTargets, bool allAppsOnly, RequestedPage page)
        {
            throw new NotImplementedException();
        }

        public CustomizationData TaskChangeContainerData(int taskHandle, ItemType type, string containerPath,
            string itemName, bool isContainer, bool? userSelected, string target, bool containerAllAppsOnly)
        {
            throw new NotImplementedException();
        }

        public CustomizationData TaskRemoveRedirection(int taskHandle, ItemType type, string containerPath,
            string itemName, bool isContainer, bool containerAllAppsOnly)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Any item type other than Data returns null before the task lookup, so a bad handle with
        /// such a type returns null without a trace.
        /// </summary>
        public IEnumerable<ItemFilterData> TaskGetItemFilters(int taskHandle, ItemType type)
        {
            VerifyControl();
            if (type != ItemType.Data)
                return null;

            var task = GetServiceTask(taskHandle);
            if (task == null)
            {
                Ts.TraceCaller($"Invalid taskHandle: {taskHandle}");
                return null;
            }

            var list = new List<ItemFilterData>();
            return list;
        }

        public CustomizationData TaskChangeItemFilter(int taskHandle, ItemType type, int index, ItemFilterData filter)
        {
            throw new NotImplementedException();
        }

        public CustomizationData TaskSwapItemFilters(int taskHandle, ItemType type, int index1, int index2)
        {
            throw new NotImplementedException();
        }

        public bool TaskSetVanPassword(int taskHandle, string password)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Any valid task receives the same fixed statistics, whatever includeDriveSpace is set to.
        /// </summary>
        public TaskStats TaskGetStats(int taskHandle, bool includeDriveSpace)
        {
            VerifyControl();

            var task = GetServiceTask(taskHandle);
            if (task == null)
            {
                Ts.TraceCaller($"Invalid taskHandle: {taskHandle}");
                return null;
            }

            // The disk figures are 253 containers and 765,392 items totalling 400,000,000,000
            // bytes; the registry figures are 921 containers and 6,583 items totalling 325,000
            // bytes.
            return new TaskStats
            {
                Disk = new ContainerStats
                {
                    NumContainers = 253,
                    NumItems = 765392,
                    TotalSize = 400000000000
                },
                Registry = new ContainerStats
                {
                    NumContainers = 921,
                    NumItems = 6583,
                    TotalSize = 325000
                },
                DriveSpaceRequired = new List<DriveSpaceRequired>
                {
                    new DriveSpaceRequired
                    {
                        Drive = @"C:\", Required = 17
                    }
                }
            };
        }

        /// <summary>
        /// Null parameters give null, then an unknown task gives null; a valid task gives an empty
        /// list.
        /// </summary>
        public IEnumerable<TransferrableCategoryDefinition> TaskGetCategories(int taskHandle,
            CategoryParameters categoryParameters, RequestedPage page)
        {
            VerifyControl();
            if (categoryParameters == null || page == null)
            {
                Ts.TraceCaller("Invalid parameters");
                return null;
            }

            var task = GetServiceTask(taskHandle);
            if (task == null)
            {
                Ts.TraceCaller($"Invalid task handle {taskHandle}");
                return null;
            }

            var list = new List<TransferrableCategoryDefinition>();
            return list;
        }

        public TransferContainerData TaskGetTransferContainerData(int taskHandle, ItemType type, CategoryDefinition category,
            string path, CountDetail countDetail, RequestedPage page)
        {
            throw new NotImplementedException();
        }

        // Handle UNLOAD tasks
        public bool TaskUploadApplicationReport(int taskHandle)
        {
            VerifyControl();
            if (GetServiceTask(taskHandle) == null)
                return false;

            return true;
        }

        /// <summary>
        /// Unlike the other task queries, this one requires an Unload task; a Fill handle returns
        /// null.
        /// </summary>
        public IEnumerable<string> TaskGetRedistPackages(int unloadTaskHandle)
        {
            VerifyControl();
            var task = GetServiceTask(unloadTaskHandle);
            if (task is null || task.TaskType != PcmTaskType.Unload)
                return null;
            return new List<string>();
        }

        /// <summary>
        /// A bad handle returns the data with FailureReason set and Succeeded at its default, which
        /// is false; a valid one sets only Succeeded.
        /// </summary>
        public FinishTransferData TaskPerformPostTransferActions(int taskHandle, bool dlmgrReboot)
        {
            VerifyControl();
            var data = new FinishTransferData();
            if (GetServiceTask(taskHandle) == null)
            {
                data.FailureReason = "Invalid taskHandle";
                return data;
            }
            data.Succeeded = true;
            return data;
        }

        /// <summary>
        /// The handle is checked before initialization, so an unknown handle returns null with its
        /// own trace even when the service is not initialized.
        /// </summary>
        public AuthorizationInfo TaskGetAuthorizationInfo(int taskHandle)
        {
            VerifyControl();
            if (GetServiceTask(taskHandle) == null)
            {
                Ts.TraceCaller($"Invalid taskHandle {taskHandle}");
                return null;
            }

            if (!IsPcmoverInitialized)
            {
                Ts.TraceCaller("No registration server or app");
                return null;
            }
            return new AuthorizationInfo { IsAuthorized = true };
        }


        public bool TaskPrepareAuthorization(int taskHandle, AuthorizationRequestData authRequest)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always returns null, so no interactive alert is ever offered.
        /// </summary>
        public TaskAlertData PolicyGetInteractiveAlert(TaskAlertData.AlertType alertType) => null;

        /// <summary>
        /// Reports that the alerts were posted without storing anything.
        /// </summary>
        public bool TaskPostAlerts(int taskHandle, TaskAlertData.AlertType alertType, TaskAlertData interactiveAlert,
            string statusMessage) => true;

        #endregion ServiceTask

        #region OBSOLETE ConnectableMachine APIs
        public bool AddRemoteMachine(ConnectableMachine machine, string discoveryId, bool bSecure)
        {
            throw new NotImplementedException();
        }

        public bool SetDirection(ConnectableMachine remoteMachine)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The mock has no licence server behind it, so every serial number is refused.
        /// </summary>
        public SerialNumberInfo GetSerialNumberInfo(string serialNumber, int validationType, string subEditionId)
        {
            VerifyControl();
            return new SerialNumberInfo { Result = SerialNumberInfoResult.Invalid };
        }

        public ActivityInfo CreateConnectionActivity(ConnectionActivityParameters connectionParams)
        {
            throw new NotImplementedException();
        }

        public ActivityInfo CreateReceiverActivity(int transferMethodHandle)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<ConnectionCandidate> GetConnectionCandidates(int connectionActivityHandle)
        {
            throw new NotImplementedException();
        }

        public bool AddMachine(int connectionActivityHandle, ConnectionInfo connectionInfo)
        {
            throw new NotImplementedException();
        }

        public bool SetRoles(int connectionActivityHandle, ConnectionInfo connectionInfo, CommandRole localRole, TransferRole remoteRole)
        {
            throw new NotImplementedException();
        }

        public bool PrepareConnectionForTransfer(int connectionActivityHandle, ConnectionInfo connectionInfo)
        {
            throw new NotImplementedException();
        }

        public SslInfo GetConnectionSslInfo(int connectionActivityHandle, ConnectionInfo connectionInfo)
        {
            throw new NotImplementedException();
        }

        public AuthorizationRequestData GetAuthorizationData()
        {
            throw new NotImplementedException();
        }

        public bool SetAuthorizationData(AuthorizationRequestData authRequest)
        {
            throw new NotImplementedException();
        }
        #endregion OBSOLETE ConnectableMachine APIs
        #endregion Control Members
    }
}
