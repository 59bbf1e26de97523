/*
 * Opens a script-based client to the unified service at a given endpoint, recording the endpoint's
 * host name and exposing the opened client as the unified interface. Errors raised while creating
 * or opening the client are not rethrown: they are traced, the client is cleared and the exception
 * is kept in LastException for callers to inspect.
 */
using Elretra.PcmoverUnified.Contracts;
using Elretra.Tools.Helpers;
using ScriptApi.Unified;
using System;
using System.ServiceModel;
using TransferManager.Infrastructure;

namespace TransferManager.Services
{
    public class UnifiedScrConnection : ConnectionBase<UnifiedScriptClient>, IPcmoverUnifiedConnection
    {
        #region IPcmoverUnifiedConnection Members

        public IPcmoverUnified UnifiedInterface => _proxy;
        public string HostName { get; }

        #endregion IPcmoverUnifiedConnection Members

        public UnifiedScrConnection(EndpointAddress endpointAddress, IPcmoverUnifiedCallback callback, LlTraceSource ts)
            : base(ts)
        {
            var uri = endpointAddress?.Uri;
            // A null address or URI returns before HostName or the client is assigned here, and no
            // exception is recorded.
            if (uri == null)
            {
                return;
            }

            try
            {
                Ts?.TraceVerbose($"Creating unified Scr connection at {endpointAddress}");
                HostName = endpointAddress.Uri.Host;

                _proxy = new UnifiedScriptClient(uri, callback, Ts);
                _proxy.Open();

                Ts?.TraceInformation("Created Unified connection");

            }
            catch (Exception e)
            {
                Ts?.TraceException(e);
                // Clearing the client means UnifiedInterface returns null after a failed open.
                _proxy = null;
                this.LastException = e;
            }

        }
    }
}
