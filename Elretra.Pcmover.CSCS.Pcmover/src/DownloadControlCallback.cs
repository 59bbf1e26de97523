/*
 * Handles download-control notifications from the download service and relays each one in two
 * ways. It runs the script function named in DownloadControlCallbacks through the interpreter
 * inherited from DownloadMonitorCallback. When the wrapper's EventCollector is collecting, it also
 * queues a one-line text record there. Status changes are handled by the base class using
 * DownloadMonitorCallbacks. Both callback objects belong to the DownloadWrapper, so names set on
 * the wrapper later still take effect here.
 */
namespace Elretra.Pcmover.CSCS.Pcmover
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using Elretra.Download.Contracts;
    using Elretra.Download.Proxies;

    /// <summary>
    /// With UseSynchronizationContext false, WCF does not marshal callbacks onto a captured
    /// synchronization context, so they arrive on WCF threads. With Reentrant concurrency, the
    /// service can call back while this side is waiting on its own outgoing call.
    /// </summary>
    [CallbackBehavior(IncludeExceptionDetailInFaults = true, UseSynchronizationContext = false, ValidateMustUnderstand = true, ConcurrencyMode = ConcurrencyMode.Reentrant)]
    internal class DownloadControlCallback : DownloadMonitorCallback,
        IDownloadControlCallback
    {
        private DownloadControlCallbacks _controlCallbacks;

        public DownloadControlCallback(DownloadWrapper downloadWrapper, DownloadControlCallbacks controlCallbacks, DownloadMonitorCallbacks monitorCallbacks)
            : base(downloadWrapper, monitorCallbacks)
        {
            _controlCallbacks = controlCallbacks;
        }

        public void DisplayDownloadError(IEnumerable<string> failedPackages)
        {
            // This read has no null check, unlike the other handlers, so it needs a non-null
            // _controlCallbacks.
            string callback = _controlCallbacks.DisplayDownloadError;

            if (!string.IsNullOrWhiteSpace(callback))
            {
                // The failed package names are copied into a List so the script receives a
                // concrete list rather than a lazy sequence.
                InterpreterInstance.Run(
                    callback,
                    new SplitAndMerge.Variable(new List<string>(failedPackages)));
            }

            if (Events.CollectEvents)
            {
                // The names are joined with commas and no spaces. For example, "a" and "b" become
                // "DisplayDownloadError:a,b", and an empty sequence gives "DisplayDownloadError:".
                string failed = string.Empty;

                foreach(string name in failedPackages)
                {
                    if (failed.Length > 0)
                    {
                        failed += ",";
                    }

                    failed += name;
                }

                Events.QueueEvent(string.Format("DisplayDownloadError:{0}", failed));
            }
        }

        public void DownloadCompleted(bool restart)
        {
            string callback = _controlCallbacks?.DownloadCompleted;
            if (!string.IsNullOrWhiteSpace(callback))
            {
                InterpreterInstance.Run(
                    callback,
                    new SplitAndMerge.Variable(restart));
            }

            if (Events.CollectEvents)
            {
                Events.QueueEvent(string.Format("DownloadCompleted:{0}", restart));
            }
        }

        public void PackageUpdated(DownloadPackage package)
        {
            string callback = _controlCallbacks?.PackageUpdated;
            if (!string.IsNullOrWhiteSpace(callback))
            {
                InterpreterInstance.Run(
                    callback,
                    new SplitAndMerge.Variable(package));
            }

            if (Events.CollectEvents)
            {
                // Only the package name goes into the event text. The script callback receives the
                // whole package object.
                Events.QueueEvent(string.Format("PackageUpdated:{0}", package.Name));
            }
        }

        public void TimeToReboot()
        {
            string callback = _controlCallbacks?.TimeToReboot;
            if (!string.IsNullOrWhiteSpace(callback))
            {
                // The script function is run with a null argument list, because this notification
                // carries no data.
                InterpreterInstance.Run(
                    callback,
                    null);
            }

            if (Events.CollectEvents)
            {
                Events.QueueEvent("TimeToReboot");
            }
        }
    }
}
