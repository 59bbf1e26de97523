/*
 * Receives monitor notifications from the engine over a WCF duplex channel and forwards each one
 * in up to three ways. It runs a script function whose name comes from PcmoverMonitorCallbacks,
 * hands progress and activity changes to the PcmoverWrapper, and queues a text line on the
 * wrapper's event collector. The script runs synchronously on the callback thread before the other
 * steps, so a slow script delays them. The handlers are virtual, and PcmoverControlCallback builds
 * on this class using the same engine, interpreter and collector.
 */
using Elretra.Pcmover.ClientEngine;
using Elretra.Pcmover.Contracts;
using System;
using System.Threading.Tasks;
using SplitAndMerge;
using System.ServiceModel;
namespace Elretra.Pcmover.CSCS.Pcmover
{
    /// <summary>
    /// Reentrant lets a handler call out to the service while a callback is still in progress. With
    /// no synchronization context, callbacks run on worker threads instead of being marshalled to a
    /// UI thread.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true, ValidateMustUnderstand = true)]

    public class PcmoverMonitorCallback : IPcmoverMonitorCallback
    {
        public PcmoverMonitorCallback(PcmoverWrapper engine, PcmoverMonitorCallbacks monitorCallbacks)
        {
            Engine = engine;
            _monitorCallbacks = monitorCallbacks;
        }

        /// <summary>
        /// Events and InterpreterInstance are read through the engine on every use, so they follow
        /// whatever the engine currently holds.
        /// </summary>
        protected PcmoverWrapper Engine { get; }
        protected EventCollector Events => Engine.Events;

        protected Interpreter InterpreterInstance => Engine.InterpreterInstance;

        /// <summary>
        /// Can be null; each handler reads it with ?. so a missing set of names just skips the
        /// script step.
        /// </summary>
        private PcmoverMonitorCallbacks _monitorCallbacks;


        public virtual void PcmoverStatusChanged(PcmoverStatusInfo newStatusInfo)
        {
            var callback = _monitorCallbacks?.PcmoverStatusChanged;
            // A null, empty or blank name means no script is configured, but the event line below
            // is still queued.
            if (!string.IsNullOrWhiteSpace(callback))
            {
                InterpreterInstance.Run(callback, new Variable(newStatusInfo));
            }

            if (Events.CollectEvents)
            {
                // Queued only while collection is on, as the method name, a colon and
                // comma-separated fields: here the state, the controller flag and the pending
                // callback count.
                Events.QueueEvent($"{nameof(PcmoverStatusChanged)}:{newStatusInfo.State},{newStatusInfo.HasController},{newStatusInfo.NumCallbacksPending}");
            }

        }

        public virtual void ActivityProgress(ActivityInfo activityInfo, ProgressInfo progressInfo)
        {
            var callback = _monitorCallbacks?.ActivityProgress;
            if (!string.IsNullOrWhiteSpace(callback))
            {
                InterpreterInstance.Run(callback, new Variable(activityInfo), new Variable(progressInfo));
            }

            // Started on the thread pool and not awaited, so the engine's progress handling runs
            // alongside the event queueing below instead of holding up this callback.
            Task.Run(() => Engine.Progress(activityInfo, progressInfo));

            if (Events.CollectEvents)
            {
                // The timestamp uses the "s" format, a sortable ISO 8601 form with seconds and no
                // offset. Action and Item come last, so commas inside them cannot shift the
                // earlier fields.
                Events.QueueEvent($"{nameof(ActivityProgress)}:"
                    + $"{activityInfo.Handle},"
                    + $"{activityInfo.Type},"
                    + progressInfo.TimeStampUtc.ToString("s") + ","
                    + $"{progressInfo.TaskCode},"
                    + $"{progressInfo.ActionCode},"
                    + $"{progressInfo.ItemCode},"
                    + $"{progressInfo.Percentage},"
                    + $"{progressInfo.BytesProcessed},"
                    + $"{progressInfo.Action},"
                    + $"{progressInfo.Item}");
            }
        }

        public virtual void ActivityChanged(ActivityInfo activityInfo, MonitorChangeType change)
        {
            var callback = _monitorCallbacks?.ActivityChanged;
            if (!string.IsNullOrWhiteSpace(callback))
            {
                InterpreterInstance.Run(callback, new Variable(activityInfo), new Variable(change));
            }

            // Same fire-and-forget hand-off as in ActivityProgress, this time to the engine's
            // activity-change handling.
            Task.Run(() => Engine.OnActivityChanged(activityInfo, change));

            if (Events.CollectEvents)
            {
                // Unlike the other lines, the fields after Phase are separated by a comma and a
                // space.
                Events.QueueEvent($"{nameof(ActivityChanged)}:{change},{activityInfo.Handle},{activityInfo.State},{activityInfo.Phase}, {activityInfo.Type}, {activityInfo.FailureReason}, {activityInfo.Message}");
            }

        }

        public virtual void MachineChanged(MachineData machineData, MonitorChangeType change)
        {
            var callback = _monitorCallbacks?.MachineChanged;
            if (!string.IsNullOrWhiteSpace(callback))
            {
                InterpreterInstance.Run(callback, new Variable(machineData), new Variable(change));
            }

            if (Events.CollectEvents)
            {
                Events.QueueEvent($"{nameof(MachineChanged)}:{change},{machineData.Handle}");
            }

        }

        public virtual void TaskChanged(PcmTaskData taskData, MonitorChangeType change)
        {
            var callback = _monitorCallbacks?.TaskChanged;
            if (!string.IsNullOrWhiteSpace(callback))
            {
                InterpreterInstance.Run(callback, new Variable(taskData), new Variable(change));
            }

            if (Events.CollectEvents)
            {
                Events.QueueEvent($"{nameof(TaskChanged)}:{change},{taskData.Handle}");
            }
        }

        public virtual void TransferMethodChanged(TransferMethodData transferMethodData, MonitorChangeType change)
        {
            var callback = _monitorCallbacks?.TransferMethodChanged;
            if (!string.IsNullOrWhiteSpace(callback))
            {
                InterpreterInstance.Run(callback, new Variable(transferMethodData), new Variable(change));
            }

            if (Events.CollectEvents)
            {
                Events.QueueEvent($"{nameof(TransferMethodChanged)}:{change},{transferMethodData.Handle}");
            }
        }

        public virtual void PublicPropertyChanged(string key, string value)
        {
            var callback = _monitorCallbacks?.PublicPropertyChanged;
            if (!string.IsNullOrWhiteSpace(callback))
            {
                InterpreterInstance.Run(callback, new Variable(key), new Variable(value));
            }

            if (Events.CollectEvents)
            {
                Events.QueueEvent($"{nameof(PublicPropertyChanged)}:{key},{value}");
            }
        }
    }
}
