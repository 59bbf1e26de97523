/*
 * Tracks computers added by host name and adds or removes the loader and PCmover endpoints of
 * each. A single list, locked on itself, holds the entries. The list is read through Get, which
 * matches hosts regardless of case. Event subscriptions made in the constructor drive the
 * automatic steps: a discovery start refreshes every entry, load-state changes switch PCmover
 * endpoints, and removal requests drop and dispose entries. Direct calls can do the same work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Prism.Events;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.DiscoveryEvents;
using TransferManager.PcmMonitors;
using TransferManager.PcmMonitors.Computers;
using PcmMonitorEvents = TransferManager.PcmMonitors.PcmMonitorEvents;

namespace TransferManager.Computers.AddedComputers
{
    public class AddedComputerCollection
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IPcmoverWcf _pcmoverWcf;
        private readonly LlTraceSource _ts;

        public AddedComputerCollection(IEventAggregator eventAggregator, IPcmoverWcf pcmoverWcf, LlTraceSource ts)
        {
            _eventAggregator = eventAggregator;
            _pcmoverWcf = pcmoverWcf;
            _ts = ts;
            _eventAggregator.GetEvent<StartDiscovery>().Subscribe(RefreshAll);
            _eventAggregator.GetEvent<PcmMonitorEvents.LoadStateChanged>().Subscribe(OnLoadStateChanged);
            _eventAggregator.GetEvent<RemoveComputerRequest>().Subscribe(OnRemoveComputerRequest);
        }

        private readonly List<AddedComputerDiscovery> _addedComputers = new List<AddedComputerDiscovery>();

        /// <summary>
        /// Takes the list lock itself, which is safe inside the callers' locks because a C# lock
        /// can be re-entered by the same thread; returns null for an unknown host.
        /// </summary>
        public AddedComputerDiscovery Get(string host)
        {
            lock (_addedComputers)
            {
                return _addedComputers.FirstOrDefault(c => string.Compare(c.Host, host, true) == 0);
            }
        }
        /// <summary>
        /// Returns false only when a new entry fails its IsValid check. An already-known host is
        /// not recreated, but its loader endpoints are still added again.
        /// </summary>
        public bool AddComputer(string host, SchemeHelper.ConnectionType connectionType)
        {
            AddedComputerDiscovery addedComputer;
            lock (_addedComputers)
            {
                addedComputer = Get(host);
                if (addedComputer == null)
                {
                    addedComputer = new AddedComputerDiscovery(host, connectionType, _pcmoverWcf);
                    if (!addedComputer.IsValid)
                    {
                        return false;
                    }
                    // The host is allowed before it is stored, so a stored entry always has its
                    // host allowed.
                    _pcmoverWcf.AllowHost(host);
                    _addedComputers.Add(addedComputer);
                }
            }
            // Runs outside the lock so endpoint work does not block other callers.
            addedComputer.AddLoaderEndpoints();
            return true;
        }

        /// <summary>
        /// Like the other endpoint helpers, this silently does nothing when the host is not in the
        /// list.
        /// </summary>
        public void AddLoaderEndpoint(string host)
        {
            AddedComputerDiscovery c = Get(host);
            c?.AddLoaderEndpoints();
        }

        public void RemoveLoaderEndpoint(string host)
        {
            AddedComputerDiscovery c = Get(host);
            c?.RemoveLoaderEndpoints();
        }


        public void AddPcmoverEndpoints(string host)
        {
            AddedComputerDiscovery c = Get(host);
            c?.AddPcmoverEndpoints();
        }


        public void RemovePcmoverEndpoints(string host)
        {
            AddedComputerDiscovery c = Get(host);
            c?.RemovePcmoverEndpoints();
        }

        public void RemoveComputer(string host)
        {
            AddedComputerDiscovery addedComputer;
            lock (_addedComputers)
            {
                addedComputer = Get(host);
                if ( addedComputer==null)
                {
                    return;
                }
                _addedComputers.Remove(addedComputer);
            }
            // Disposed only after leaving the lock, once no lookup can return it any more.
            addedComputer.Dispose();
        }
        private void RefreshAll()
        {
            List<AddedComputerDiscovery> addedComputers;
            lock (_addedComputers)
            {
                // Refreshes a snapshot, so entries can be added or removed during the loop without
                // invalidating it or holding the lock.
                addedComputers = _addedComputers.ToList();
            }
            foreach (AddedComputerDiscovery addedComputerDiscovery in addedComputers)
            {
                addedComputerDiscovery.Refresh();
            }
        }
        private void OnLoadStateChanged(PcmMonitor mon)
        {
            // States other than these two leave endpoints unchanged.
            switch (mon.MonitorState.LoadState)
            {
                case Elretra.PcmoverLoad.Contracts.LoadState.UploadingLoader:
                    RemovePcmoverEndpoints(mon.HostName);
                    break;
                case Elretra.PcmoverLoad.Contracts.LoadState.LoaderReady:
                    AddPcmoverEndpoints(mon.HostName);
                    break;
            }
            
        }
        private void OnRemoveComputerRequest(string host)
        {
            RemoveComputer(host);
        }
    }
}
