/*
 * Keeps a thread-shared list of PcmMonitor objects in step with discovery events, looking monitors
 * up by host name and ignoring case. The constructor subscribes to endpoint found, lost and
 * refreshed events and to transfer changes, then replays each endpoint the WCF object already
 * knows through the found handler. Found creates or updates a monitor and publishes events. Lost
 * drops the endpoint and removes the monitor once it has no endpoints and is not in a driven
 * transfer; a later transfer change can finish that removal. Disposing the collection disposes
 * each monitor it holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elretra.Pcmover.Contracts;
using Prism.Events;
using TransferManager.Infrastructure;
using DiscoveryEvents = TransferManager.Infrastructure.DiscoveryEvents;
using Elretra.Tools.Helpers;

namespace TransferManager.PcmMonitors.Computers
{
    public class PcmMonitorCollection : IPcmMonitorCollection, IDisposable
    {
        IEventAggregator _eventAggregator;
        /// <summary>
        /// Also serves as the lock for the list and for changes to each monitor's endpoint set.
        /// </summary>
        List<PcmMonitor> _monitors = new List<PcmMonitor>();
        IPcmoverWcf _pcmoverWcf;
        LlTraceSource _ts;

        public PcmMonitorCollection(IPcmoverWcf pcmoverWcf, IEventAggregator eventAggregator, LlTraceSource ts)
        {
            _pcmoverWcf = pcmoverWcf;
            _eventAggregator = eventAggregator;
            _ts = ts;
            SetupDiscovery();
        }

        private void SetupDiscovery()
        {
            _eventAggregator.GetEvent<DiscoveryEvents.EndpointFound>().Subscribe(OnEndpointFound);
            _eventAggregator.GetEvent<DiscoveryEvents.EndpointLost>().Subscribe(OnEndpointLost);
            _eventAggregator.GetEvent<DiscoveryEvents.EndpointRefreshed>().Subscribe(OnEndpointFound);

            _eventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorTransferChanged>().Subscribe(OnTransferChanged);

            // Replaying known endpoints after subscribing means an endpoint announced in between
            // still arrives; seeing it twice only repeats the endpoint-added event.
            foreach (var e in _pcmoverWcf.GetKnownEndpoints())
            {
                OnEndpointFound(e);
            }
        }


        private PcmMonitor FindPcmMonitor(PcmoverEndpointAddress pcmAddress)
        {
            // Only the host name is compared, so addresses sharing a host map to one monitor.
            return FindMonitorByHostName(pcmAddress.HostName);
        }

        private void OnEndpointFound(PcmoverEndpointAddress pcmAddress)
        {
            PcmMonitor monitor = null;
            bool isNew = false;
            bool isUpdated = false;
            // Looking up and adding under one lock stops two found events for a new host from
            // creating two monitors. The nested lock in FindMonitorByHostName is fine because C#
            // locks are reentrant.
            lock (_monitors)
            {
                monitor = FindPcmMonitor(pcmAddress);
                if (monitor == null)
                {
                    _ts.TraceCaller("Creating PcmMonitor object for " + pcmAddress.HostName);
                    monitor = new PcmMonitor(new PcmServiceModel(pcmAddress), _pcmoverWcf, _eventAggregator, _ts, pcmAddress.IsAdded);
                    _monitors.Add(monitor);
                    isNew = true;
                }
                else if (!monitor.Model.Endpoints.Matches(pcmAddress))
                {
                    monitor.Model.Endpoints.Set(pcmAddress);
                    isUpdated = true;
                }
            }
            // Events are published after the lock is released, so subscribers run without holding
            // it.
            if (isNew)
            {
                _eventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorAdded>().Publish(monitor);
            }
            if (isUpdated)
            {
                _eventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorEndpointChanged>().Publish(monitor);
            }
            // Published on every found or refreshed call, even when the monitor was neither
            // created nor changed.
            _eventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorEndpointAdded>().Publish(monitor);
        }

        private void OnEndpointLost(PcmoverEndpointAddress pcmAddress)
        {
            // The lookup happens outside the lock, so the monitor may already have left the list;
            // RemoveMonitor checks for that.
            var monitor = FindPcmMonitor(pcmAddress);
            if (monitor == null)
            {
                return;
            }
            // Under the lock that OnEndpointFound sets endpoints in.
            lock (_monitors)
            {
                monitor.Model.Endpoints.Remove(pcmAddress);
            }
            // For example, with two endpoints and one lost, the monitor stays and only the
            // endpoint-changed event goes out.
            if (monitor.HasEndpoints)
            {
                _eventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorEndpointChanged>().Publish(monitor);
                return;
            }
            // With no endpoints left but a driven transfer running, the monitor is kept;
            // OnTransferChanged removes it once the transfer ends.
            if (monitor.IsInDrivenTransfer)
            {
                _ts.TraceCaller("Last endpoint removed from " + pcmAddress.HostName + ", but it is in a driven transfer");
                _eventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorNoEndpointsDuringTransfer>().Publish(monitor);
                return;
            }
            
            RemoveMonitor(monitor);
        }

        /// <summary>
        /// Subscribers receive the removed event before the monitor is disposed, so they can still
        /// read it. The conditions are checked again under the lock, where an endpoint found since
        /// keeps the monitor, and a monitor already removed is not removed again.
        /// </summary>
        private void RemoveMonitor(PcmMonitor mon)
        {
            lock (_monitors)
            {
                if (mon.HasEndpoints || mon.IsInDrivenTransfer || !_monitors.Remove(mon))
                {
                    return;
                }
            }
            _ts.TraceCaller("Removing PcmMonitor object for " + mon.HostName);
            _eventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorRemoved>().Publish(mon);
            mon.Dispose();
        }

        private void OnTransferChanged(PcmMonitor mon)
        {
            // Although the endpoints were not cleaned out while the monitor was running a driven transfer,
            // the PCmover instance may have exited.  If it has no remaining endpoints, and is no longer in
            // a driven transfer, we can clean it out now.
            if (!mon.IsInDrivenTransfer && !mon.HasEndpoints)
            {
                // RemoveMonitor repeats these checks under the lock, because they are read here
                // without it.
                RemoveMonitor(mon);
            }
        }

        public List<PcmMonitor> GetMonitorList()
        {
            lock (_monitors)
            {
                // Returns a copy, so callers can iterate without the lock while the list changes.
                return _monitors.ToList();
            }
        }
        public PcmMonitor FindMonitorByHostName(string hostName)
        {
            lock (_monitors)
            {
                // Returns the first match, or null when no host name matches.
                return _monitors.FirstOrDefault(m => string.Compare(m.HostName, hostName, true) == 0);
            }
        }

        public List<PcmMonitor> FindMonitorsByMachineName(string machineName)
        {
            lock (_monitors)
            {
                // Several monitors can share a machine name, so this returns a list, which is
                // empty when none match.
                return _monitors.Where(m => string.Compare(m.MachineName, machineName, true) == 0).ToList();
            }
        }

        public bool Contains(PcmMonitor mon)
        {
            lock (_monitors)
            {
                return _monitors.Contains(mon);
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes calls after the first do nothing, so monitors are disposed once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Monitors are disposed under the lock so the list cannot change during the
                    // loop.
                    lock (_monitors)
                    {
                        foreach (var mon in _monitors)
                        {
                            mon.Dispose();
                        }
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
