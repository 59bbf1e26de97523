/*
 * Chooses and builds a connection to a PCmover loader from an endpoint address. The factory sends
 * script schemes to a script client, then reads the URI's base name to pick a service or UI WCF
 * client. Each of these opens its proxy in the constructor and exposes it as one loader interface.
 * The two loader WCF classes do not check the endpoint's binding or contract first; any failure
 * during construction or opening is caught and stored in LastException.
 */
using System;
using System.Security.Principal;
using System.ServiceModel;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverLoad.Proxies;
using Elretra.PcmoverLoader.Infrastructure;
using Elretra.Pcmover.ScriptApi.Loader;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using TransferManager.Infrastructure;

namespace TransferManager.Services
    {
    public static class PcmoverLoaderConnectionFactory
    {
        /// <summary>
        /// Returns null for a null address, or for a non-script URI whose base name matches neither
        /// value, so callers must check for it. The result may also be a connection whose open
        /// failed, so IsOpen and LastException still need checking.
        /// </summary>
        public static IPcmoverLoaderConnection Create(EndpointAddress endpointAddress, LlTraceSource ts)
        {
            if (endpointAddress != null)
            {
                string scheme = endpointAddress.Uri.Scheme;
                // The scheme test runs first, so a script URI never reaches the base-name lookup.
                if (SchemeHelper.IsScriptConnectionType(scheme))
                {
                    return new PcmoverLoaderScrConnection(endpointAddress, ts);
                }
                LlUriProperties props = new LlUriProperties(scheme) { Uri = endpointAddress.Uri };
                string baseName = props.BaseName;
                // Plain string equality, so the base name must match exactly, including case.
                if (baseName == "pcmoverloaderservice")
                {
                    return new PcmoverLoaderServiceWcfConnection(endpointAddress, ts);
                }
                if(baseName == "pcmoverloaderui")
                {
                    return new PcmoverLoaderUiWcfConnection(endpointAddress, ts);
                }
            }
            return null;
        }
    }
    public class PcmoverLoaderServiceWcfConnection : ConnectionBase<PcmoverLoaderClient<IPcmoverLoaderService>>,
        IPcmoverLoaderConnection
    {
        /// <summary>
        /// Null whenever construction failed or Close has run.
        /// </summary>
        public IPcmoverLoaderBase LoaderInterface => _proxy;

        public PcmoverLoaderServiceWcfConnection(EndpointAddress endpointAddress, LlTraceSource ts) : base(ts)
        {
            try
            {
                Ts?.TraceVerbose($"Creating loader service connection at {endpointAddress}");
                var pcmLoaderEndpoint =
                    new PcmoverLoaderServiceEndpoint(new ServiceBindingFactories_Framework())
                        { Uri = endpointAddress.Uri };
                _proxy = new PcmoverLoaderClient<IPcmoverLoaderService>(pcmLoaderEndpoint.Binding,
                    pcmLoaderEndpoint.EndpointAddress);
                // Delegation lets the loader service act as the calling Windows user toward other
                // machines.
                _proxy.ClientCredentials.Windows.AllowedImpersonationLevel =
                    TokenImpersonationLevel.Delegation;
                _proxy.Open();
            }
            catch (Exception e)
            {
                Ts?.TraceException(e, $"PcmoverLoaderServiceConnection constructor for {endpointAddress}");
                _proxy = null;
                LastException = e;
            }
        }
    }
    public class PcmoverLoaderScrConnection : ConnectionBase<LoaderScriptClient>,
        IPcmoverLoaderConnection
    {
        public IPcmoverLoaderBase LoaderInterface => _proxy;

        public PcmoverLoaderScrConnection(EndpointAddress endpointAddress, LlTraceSource ts) : base(ts)
        {
            try
            {
                Ts?.TraceVerbose($"Creating loader service connection at {endpointAddress}");
                // The script client takes the URI and the trace source directly, with no binding
                // step.
                _proxy = new LoaderScriptClient(endpointAddress.Uri, Ts);
                _proxy.Open();
            }
            catch (Exception e)
            {
                Ts?.TraceException(e, $"PcmoverLoaderServiceScrConnection constructor for {endpointAddress}");
                _proxy = null;
                LastException = e;
            }
        }
    }
    public class PcmoverLoaderUiWcfConnection : ConnectionBase<PcmoverLoaderClient<IPcmoverLoaderUi>>,
        IPcmoverLoaderConnection
    {
        public IPcmoverLoaderBase LoaderInterface => _proxy;

        public PcmoverLoaderUiWcfConnection(EndpointAddress endpointAddress, LlTraceSource ts) : base(ts)
        {
            try
            {
                Ts?.TraceVerbose($"Creating loader UI WCF connection at {endpointAddress}");
                var pcmLoaderEndpoint =
                    new PcmoverLoaderUiEndpoint(new ServiceBindingFactories_Framework())
                        { Uri = endpointAddress.Uri };
                _proxy = new PcmoverLoaderClient<IPcmoverLoaderUi>(pcmLoaderEndpoint.Binding,
                    pcmLoaderEndpoint.EndpointAddress);
                _proxy.ClientCredentials.Windows.AllowedImpersonationLevel =
                    TokenImpersonationLevel.Delegation;
                _proxy.Open();
            }
            catch (Exception e)
            {
                // Only this class filters on verbose tracing, so a failed UI connection leaves no
                // trace at lower levels, though LastException is still set.
                if (Ts != null && Ts.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
                {
                    Ts.TraceException(e, $"PcmoverLoaderUiConnection constructor for {endpointAddress}");
                }
                _proxy = null;
                LastException = e;
            }
        }
    }
}
