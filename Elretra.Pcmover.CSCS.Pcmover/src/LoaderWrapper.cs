/*
 * Connects a script to a local loader over net.tcp and reports the outcome to a named script
 * function. StartConnection hands the work to a worker task, and ConnectToLoaderService first
 * checks LoaderInterface. If it is unset, MakeConnection builds the address from the subclass's
 * port and base name, and ConnectToLoaderControl opens a client and stores it. LoaderInterface is
 * the only connection state, so once set, later starts report "Already connected" without
 * reopening.
 */
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.Pcmover.CSCS.Pcmover
{
    using System;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using Elretra.PcmoverLoad.Contracts;
    using Elretra.PcmoverLoad.Proxies;
    using Elretra.PcmoverLoader.Infrastructure;

    /// <summary>
    /// Shared connect logic for the loader; subclasses pick the port, base name and endpoint kind.
    /// </summary>
    public abstract class LoaderWrapper<TChannel> where TChannel : class, IPcmoverLoaderBase
    {
        private PcmoverModuleInstance _moduleInstance;

        public LoaderWrapper(PcmoverModuleInstance moduleInstance)
        {
            this._moduleInstance = moduleInstance;
        }

        public abstract bool IsService { get; }
        /// <summary>
        /// Read each time MakeConnection builds an address, so the subclass values fix the target.
        /// </summary>
        protected abstract int PcmoverLoaderPort { get; }
        protected abstract string BaseName { get; }

        /// <summary>
        /// Returns at once and always reports true; the result reaches the script function
        /// asynchronously.
        /// </summary>
        public bool StartConnection(string callback)
        {
            // The task's result is discarded; the script learns the outcome only through the
            // callback.
            Task.Run(() => this.ConnectToLoaderService(callback));
            return true;
        }

        /// <summary>
        /// Any non-null value, however it was set, makes later starts skip connecting.
        /// </summary>
        public virtual IPcmoverLoaderBase LoaderInterface { get; set; }

        private bool ConnectToLoaderService(string callback)
        {
            try
            {
                // Any interface set counts as connected; it is not checked for liveness.
                if (this.LoaderInterface != null)
                {
                    this._moduleInstance.RunCustomFunction(callback, true, "Already connected");
                    return true;
                }

                if (this.MakeConnection())
                {
                    this._moduleInstance.RunCustomFunction(callback, true ,"Connected");
                    return true;
                }
            }
            catch (Exception e)
            {
                // Exceptions become a false flag with their message; nothing is rethrown into the
                // worker task.
                this._moduleInstance.RunCustomFunction(callback, false, e.Message);
                return false;
            }

            // Reached when MakeConnection returned false without throwing, such as for an invalid
            // endpoint or an unreachable host.
            this._moduleInstance.RunCustomFunction(callback, false, "Failed to connect");
            return false;
        }

        private bool MakeConnection(EndpointAddress defaultAddress = null)
        {
            var address = defaultAddress ?? new EndpointAddress($"{Uri.UriSchemeNetTcp}://localhost:{this.PcmoverLoaderPort}/{this.BaseName}/none/none/{ContractConstants.ContractVersion}/{ContractConstants.LoadContractName}");
            return this.ConnectToLoaderControl(address);
        }

        private bool ConnectToLoaderControl(EndpointAddress endpointAddress)
        {
            PcmoverLoaderClient<TChannel> newClient = null;
            try
            {
                // Only the endpoint type differs between the two subclasses; both use the same
                // binding factories.
                LlEndpoint endpoint 
                    = IsService
                        ? new PcmoverLoaderServiceEndpoint(new ServiceBindingFactories_S20()) 
                           : new PcmoverLoaderUiEndpoint(new ServiceBindingFactories_S20());
                endpoint.Uri = endpointAddress.Uri;
                // A missing binding or invalid contract fails before any network attempt.
                if (endpoint.Binding == null || !endpoint.IsValidContract)
                {
                    this._moduleInstance.Ts.TraceError($"Invalid loader Uri {endpointAddress.Uri}");
                    return false;
                }

                newClient
                    = new PcmoverLoaderClient<TChannel>(endpoint.Binding, endpointAddress);
                // Opened before being stored, so LoaderInterface is set only on a successful open.
                newClient.Open();
                LoaderInterface = newClient;
            }
            catch (EndpointNotFoundException e)
            {
                // Only an unreachable endpoint is handled here; other exceptions from building or
                // opening rise to ConnectToLoaderService, which passes their message to the
                // script.
                newClient?.Abort();
                this._moduleInstance.Ts.TraceException(e, "ConnectToLoaderControl");
                return false;
            }

            // Reached only after Open succeeded and LoaderInterface holds the new client.
            return true;
        }
    }
}
