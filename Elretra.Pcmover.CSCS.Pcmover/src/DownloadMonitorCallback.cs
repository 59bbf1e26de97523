/*
 * Handles download status notifications. The function named in DownloadMonitorCallbacks runs with
 * the new status, and then a text event is queued if the wrapper's EventCollector is collecting.
 * The interpreter and collector are looked up through the DownloadWrapper on each access rather
 * than stored. This lets the subclass DownloadControlCallback share them with its own handlers.
 */
namespace Elretra.Pcmover.CSCS.Pcmover
{
    using System.ServiceModel;
    using Elretra.Download.Contracts;
    using Elretra.Download.Proxies;
    using SplitAndMerge;

    public class DownloadMonitorCallbacks
    {
        public string DownloadStatusChanged { get; set; }
    }

    public class DownloadMonitorCallback : IDownloadMonitorCallback
    {
        private DownloadMonitorCallbacks _monitorCallbacks;
        protected DownloadWrapper Wrapper { get; }
        /// <summary>
        /// Read through the wrapper each time, so every callback object of one wrapper writes into
        /// the same collector.
        /// </summary>
        protected EventCollector Events { get { return Wrapper.Events; } }
        protected Interpreter InterpreterInstance { get { return Wrapper.InterpreterInstance; } }

        public DownloadMonitorCallback(DownloadWrapper downloadWrapper, DownloadMonitorCallbacks monitorCallbacks)
        {
            Wrapper = downloadWrapper;
            _monitorCallbacks = monitorCallbacks;
        }

        public void DownloadStatusChanged(DownloadStatusInfo newStatusInfo)
        {
            string callback = _monitorCallbacks?.DownloadStatusChanged;
            if(!string.IsNullOrWhiteSpace(callback))
            {
                InterpreterInstance.Run(
                    callback,
                    new SplitAndMerge.Variable(newStatusInfo));
            }

            if (Events.CollectEvents)
            {
                // Records the state and the HasController flag, for example
                // "DownloadStatusChanged:<State>,True". The bool is formatted as True or False.
                Events.QueueEvent(string.Format("DownloadStatusChanged:{0},{1}", newStatusInfo.State, newStatusInfo.HasController));
            }
        }
    }
}
