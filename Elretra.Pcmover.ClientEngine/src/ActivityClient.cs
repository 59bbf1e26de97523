using System;
using System.Collections.Generic;
using Elretra.Pcmover.Contracts;

namespace Elretra.Pcmover.ClientEngine
{
    /// <summary>
    /// Follows one engine activity: starts or resumes it, passes on its changes and progress, and
    /// when it is done deletes it from the engine.
    /// </summary>
    public class ActivityClient
    {
        public ActivityClient(IPcmoverClientEngine engine)
        {
            Engine = engine;
        }

        protected IPcmoverClientEngine Engine { get; }

        /// <summary>
        /// The activity's handle; 0 until an activity was created.
        /// </summary>
        public int Handle { get; private set; }

        public ActivityType Type { get; private set; }

        /// <summary>
        /// True once the activity is done and being deleted.
        /// </summary>
        public bool IsStopping { get; private set; }

        public event Action<ActivityInfo, ProgressInfo> OnProgressCallback;

        public event Action<ActivityInfo, MonitorChangeType> OnActivityChangedCallback;

        public event Action<ActivityInfo> AfterDeletedCallback;

        /// <summary>
        /// Starts the activity that the engine created; one it could not create has handle 0.
        /// </summary>
        public void Start(ActivityInfo created)
        {
            if (created == null || created.Handle == 0)
            {
                return;
            }

            Attach(created.Type, created);
            OnActivityInfoChanged(Engine.ControlInterface.StartActivity(Handle));
        }

        /// <summary>
        /// Follows an activity that is already running.
        /// </summary>
        public void Resume(ActivityType type, ActivityInfo info)
        {
            Attach(type, info);
            OnActivityInfoChanged(info);
        }

        private void Attach(ActivityType type, ActivityInfo info)
        {
            Handle = info.Handle;
            Type = type;
            Engine.ActivityClients.Add(this);
        }

        public virtual void OnActivityInfoChanged(ActivityInfo activityInfo)
        {
            OnActivityChangedCallback?.Invoke(activityInfo, MonitorChangeType.Changed);
            if (activityInfo.IsDone && !IsStopping)
            {
                if (activityInfo.State == ActivityState.Success)
                {
                    OnSucceeded(activityInfo);
                }

                OnDone(activityInfo);
            }
        }

        public virtual void OnProgress(ActivityInfo activityInfo, ProgressInfo progressInfo)
        {
            OnProgressCallback?.Invoke(activityInfo, progressInfo);
        }

        public virtual void OnSucceeded(ActivityInfo info)
        {
        }

        public virtual void OnDone(ActivityInfo info)
        {
            IsStopping = true;
            Engine.ControlInterface.DeleteActivity(Handle);
            Engine.ActivityClients.Remove(this);
            AfterDeletedCallback?.Invoke(info);
        }
    }

    /// <summary>
    /// Follows a connection activity; each connection that it makes is handed to the delegate.
    /// </summary>
    public class ConnectionActivityClient : ActivityClient
    {
        public delegate void ConnectionReadyDelegate(ConnectionInfo connectionInfo);

        private readonly ConnectionReadyDelegate _connectionReady;

        public ConnectionActivityClient(IPcmoverClientEngine engine, ConnectionReadyDelegate connectionReady) : base(engine)
        {
            _connectionReady = connectionReady;
        }

        public void OnConnectionEvent(ConnectionInfo connectionInfo, ConnectionEvent connectionEvent)
        {
            if (connectionEvent == ConnectionEvent.Connected)
            {
                _connectionReady?.Invoke(connectionInfo);
            }
        }
    }

    /// <summary>
    /// An engine's activity clients; changes and progress go to the client of the activity.
    /// </summary>
    public class ActivityClientCollection : List<ActivityClient>
    {
        public new void Add(ActivityClient client)
        {
            lock (this)
                base.Add(client);
        }

        public new bool Remove(ActivityClient client)
        {
            lock (this)
                return base.Remove(client);
        }

        public ActivityClient FindByActivityType(ActivityType type)
        {
            lock (this)
                return Find(c => c.Type == type);
        }

        private ActivityClient FindByHandle(int handle)
        {
            lock (this)
                return Find(c => c.Handle == handle);
        }

        public void OnActivityInfoChanged(ActivityInfo activityInfo) =>
            FindByHandle(activityInfo.Handle)?.OnActivityInfoChanged(activityInfo);

        public void OnProgress(ActivityInfo activityInfo, ProgressInfo progressInfo) =>
            FindByHandle(activityInfo.Handle)?.OnProgress(activityInfo, progressInfo);
    }
}
