using System;
using System.Collections.Generic;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;
using Elretra.Service.Infrastructure;
using Elretra.Tools.Helpers;

namespace TransferManager.MockServices
{
    /// <summary>
    /// The engine state that every mock connection shares: this machine, the controller, the
    /// properties, and the activities, tasks and transfer methods the controller made.
    /// </summary>
    public class MockPcmoverService
    {
        private PcmoverState _state = PcmoverState.Idle;
        private string _controllerSession;

        public MockPcmoverService(LlTraceSource ts)
        {
            Ts = ts;
            Monitors = new MonitorCallbackManager<IPcmoverMonitorCallback>(ts);
            ThisMachine = new ServiceMachine(Environment.MachineName);
            // ThisMachine goes into Machines so handle lookups find it like any other machine.
            ThisMachine.Handle = Machines.Add(ThisMachine);
        }

        public LlTraceSource Ts { get; }

        public ServiceMachine ThisMachine { get; }

        public HandleCollection<ServiceMachine> Machines { get; } = new HandleCollection<ServiceMachine>();

        public MonitorCallbackManager<IPcmoverMonitorCallback> Monitors { get; }

        /// <summary>
        /// Guards ControlCallback, ControlCallbackState and ControllerSession together.
        /// </summary>
        public object ControllerLock { get; } = new object();

        public IPcmoverControlCallback ControlCallback { get; set; }

        public CallbackState ControlCallbackState { get; set; }

        public string ControllerSession
        {
            get => _controllerSession;
            set
            {
                _controllerSession = value;
                // Every change, clearing included, sends a status, since HasController is derived
                // from the session.
                NotifyStatusChanged();
            }
        }

        public void ClearController()
        {
            lock (ControllerLock)
            {
                ControlCallback = null;
                ControlCallbackState = CallbackState.None;
                // This notifies while ControllerLock is held; CallControlCallback takes the same
                // lock again, which the lock allows on the same thread. The callback state is
                // already None, so the leaving controller is not called.
                ControllerSession = null;
            }
        }

        public HandleCollection<CallbackReply> CallbackReplies { get; } = new HandleCollection<CallbackReply>();

        public string Policy { get; set; }

        public PcmoverState State
        {
            get => _state;
            set
            {
                _state = value;
                Ts?.TraceInformation($"PCmover state {value}");
                NotifyStatusChanged();
            }
        }

        /// <summary>
        /// Built fresh on each read; NumCallbacksPending counts prompts still waiting for a reply.
        /// </summary>
        public PcmoverStatusInfo Status => new PcmoverStatusInfo
        {
            State = State,
            HasController = ControllerSession != null,
            NumCallbacksPending = CallbackReplies.Count
        };

        public InitPcmoverData InitData { get; set; }

        public Dictionary<string, string> ControllerProperties { get; } = new Dictionary<string, string>();

        public Dictionary<string, string> PublicProperties { get; } = new Dictionary<string, string>();

        public string Language { get; set; }

        public string Country { get; set; }

        public HandleCollection<ServiceTransferMethodData> TransferMethods { get; } = new HandleCollection<ServiceTransferMethodData>();

        public HandleCollection<ServiceActivity> Activities { get; } = new HandleCollection<ServiceActivity>();

        public HandleCollection<ServiceTask> Tasks { get; } = new HandleCollection<ServiceTask>();

        /// <summary>
        /// Tells the monitors, and the controller when it enabled its callbacks and does not also
        /// monitor.
        /// </summary>
        public void CallMonitorCallbacks(Action<IPcmoverMonitorCallback> action, bool isProgress = false)
        {
            // Monitors are always called; the controller only when it does not also monitor, so it
            // is never told twice.
            Monitors.Call(action, isProgress);
            lock (Monitors.MonitorCallbacks)
            {
                if (Monitors.MonitorCallbacks.Exists(m => m.SessionId == ControllerSession))
                    return;
            }

            CallControlCallback(action);
        }

        /// <summary>
        /// Calls the controller when it enabled its callbacks.
        /// </summary>
        public void CallControlCallback(Action<IPcmoverControlCallback> action)
        {
            IPcmoverControlCallback callback;
            lock (ControllerLock)
            {
                // The callback is read under the lock and called outside it, so a slow or
                // reentrant callback does not hold ControllerLock.
                callback = ControlCallbackState == CallbackState.Enable ? ControlCallback : null;
            }

            try
            {
                if (callback != null)
                    action(callback);
            }
            catch (Exception ex)
            {
                // A failing controller callback is traced and swallowed, so the monitors already
                // called are not affected and the caller goes on.
                Ts?.TraceException(ex);
            }
        }

        /// <summary>
        /// Prompts the controller and waits for its SendCallbackReply; with no controller to ask,
        /// or no answer within ten minutes, the default reply stands.
        /// </summary>
        public int AskController(Func<int, Action<IPcmoverControlCallback>> prompt, int defaultReply)
        {
            if (ControlCallback == null || ControlCallbackState != CallbackState.Enable)
                return defaultReply;

            var reply = new CallbackReply(this, prompt);
            // The reply gets its handle before the prompt is sent, since the prompt is built from
            // that handle.
            reply.Handle = CallbackReplies.Add(reply);
            try
            {
                reply.Refresh();
                // Blocks the calling thread for up to ten minutes.
                return reply.Result.Wait(TimeSpan.FromMinutes(10)) ? reply.Result.Result : defaultReply;
            }
            finally
            {
                // Removed whether answered, timed out or failed, so NumCallbacksPending drops
                // again.
                CallbackReplies.Delete(reply.Handle);
            }
        }

        private void NotifyStatusChanged()
        {
            // Read once, so every callback gets the same status.
            var status = Status;
            CallMonitorCallbacks(cb => cb.PcmoverStatusChanged(status));
        }

        public void NotifyServiceTransferMethodChanged(ServiceTransferMethodData stm, MonitorChangeType change)
        {
            var data = stm.Data;
            CallMonitorCallbacks(cb => cb.TransferMethodChanged(data, change));
        }

        public void NotifyActivityChanged(ServiceActivity activity, MonitorChangeType change)
        {
            var info = activity.Info;
            CallMonitorCallbacks(cb => cb.ActivityChanged(info, change));
        }

        public ServiceActivity FindActivity(ActivityType type) => Activities.Find(a => a.Info.Type == type);

        public void AddServiceTask(ServiceTask task)
        {
            task.Handle = Tasks.Add(task);
            var data = task.Data;
            CallMonitorCallbacks(cb => cb.TaskChanged(data, MonitorChangeType.Created));
        }

        public bool DoDeleteTask(int taskHandle)
        {
            var task = Tasks.Get(taskHandle);
            // False for an unknown handle or a failed delete; no monitor is told then.
            if (task == null || !Tasks.Delete(taskHandle))
                return false;
            var data = task.Data;
            CallMonitorCallbacks(cb => cb.TaskChanged(data, MonitorChangeType.Deleted));
            return true;
        }

        /// <summary>
        /// Ends the engine's session: activities stop, everything the controller made goes, and
        /// the engine is Idle again.
        /// </summary>
        public void FreePcmoverObjects()
        {
            // Stopped activities end as failed on their own threads, possibly after Clear has
            // removed them, so their last change can arrive for an activity that is no longer
            // listed.
            Activities.CallForEach(a => a.Stop());
            Activities.Clear();
            Tasks.Clear();
            TransferMethods.Clear();
            CallbackReplies.Clear();
            InitData = null;
            // Set last, so the Idle status goes out after everything is gone.
            State = PcmoverState.Idle;
        }
    }
}
