/*
 * Adapts one unified PCmover connection to the separate loader and control connection interfaces;
 * each interface property returns the same unified object. Each adapter checks the service's
 * available contracts when it is built and marks itself closed when its contract is missing. The
 * closeUnified flag decides whether closing an adapter also closes the shared unified connection.
 */
using System;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;
using Elretra.Service.Contracts;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Pcmover.ClientEngine;
using TransferManager.Infrastructure;

namespace TransferManager.PcmMonitors.Computers
{
    public class UnifiedConnectionBase : IServiceConnection, IDisposable
    {
        protected IPcmoverUnifiedConnection _unifiedConnection;
        /// <summary>
        /// When false the adapter does not own the unified connection: Close only sets IsOpen to
        /// false and leaves the connection to others.
        /// </summary>
        protected bool _closeUnified;

        public bool IsOpen { get; set; }

        public UnifiedConnectionBase(IPcmoverUnifiedConnection unifiedConnection, bool closeUnified)
        {
            _unifiedConnection = unifiedConnection;
            _closeUnified = closeUnified;
            // Open exactly when a unified connection was supplied.
            IsOpen = _unifiedConnection != null;
        }

        public void Close()
        {
            IsOpen = false;
            if (_closeUnified)
            {
                _unifiedConnection?.Close();
                _unifiedConnection = null;
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Close();
        }

        #endregion IDisposable
    }

    public class UnifiedLoadConnection : UnifiedConnectionBase, IPcmoverLoaderConnection
    {
        public IPcmoverLoaderBase LoaderInterface => _unifiedConnection?.UnifiedInterface;

        public UnifiedLoadConnection(IPcmoverUnifiedConnection unifiedConnection, bool closeUnified) : base(unifiedConnection, closeUnified)
        {
            // A connection without the loader contract is closed at once, so IsOpen is false and,
            // if closeUnified was set, the unified connection is released.
            if (_unifiedConnection != null)
            {
                var contract = _unifiedConnection.UnifiedInterface.GetAvailableContracts();
                if (!contract.HasLoader())
                {
                    Close();
                }
            }
        }
    }

    public class UnifiedPcmoverControlConnection : UnifiedConnectionBase, IPcmoverControlConnection, IPcmoverController
    {
        public IPcmoverMonitor MonitorInterface => _unifiedConnection?.UnifiedInterface;
        public IPcmoverQuery QueryInterface => _unifiedConnection?.UnifiedInterface;
        public IPcmoverControl ControlInterface => _unifiedConnection?.UnifiedInterface;
        public string HostName => _unifiedConnection?.HostName;

        public UnifiedPcmoverControlConnection(IPcmoverUnifiedConnection unifiedConnection, bool closeUnified) : base(unifiedConnection, closeUnified)
        {
            if (_unifiedConnection != null)
            {
                var contract = _unifiedConnection.UnifiedInterface.GetAvailableContracts();
                // Same check, here for the control contract.
                if (!contract.HasFlag(AvailablePcmoverContracts.Control))
                {
                    Close();
                }
            }
        }
    }
}
