using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// Service host over one singleton instance. Each LlEndpoint in Endpoints is served once per
    /// binding factory whose binding type is in BindingTypes; an endpoint that cannot be made is
    /// traced and left out.
    /// </summary>
    public class LlServiceHost : ServiceHost
    {
        public LlServiceHost(object singletonInstance, LlTraceSource ts) : base(singletonInstance)
        {
            Ts = ts;
        }

        public LlTraceSource Ts { get; }

        /// <summary>
        /// Namespace that the served contracts are published under.
        /// </summary>
        public string ContractNamespace { get; set; }

        public List<LlEndpoint> Endpoints { get; } = new List<LlEndpoint>();

        public List<Type> BindingTypes { get; } = new List<Type>();

        protected virtual void ReadSettings()
        {
            BindingTypes.Add(typeof(NetTcpBinding));

            // Mono's named pipe listener accepts no client, so pipes are served only where the
            // .NET Framework runs.
            if (Type.GetType("Mono.Runtime") == null)
            {
                BindingTypes.Add(typeof(NetNamedPipeBinding));
            }
        }

        public virtual void ConfigureEndpoint(ServiceEndpoint endpoint)
        {
            if (!string.IsNullOrEmpty(ContractNamespace))
            {
                endpoint.Contract.Namespace = ContractNamespace;
            }
        }

        protected virtual void AddEndpoints()
        {
            foreach (var endpoint in Endpoints)
            {
                endpoint.Host = NetworkHelper.LocalHostName;
                foreach (var factory in endpoint.Factories.Where(f => BindingTypes.Contains(f.Type)))
                {
                    try
                    {
                        // The address names this machine, as discovery hands it on; the listener
                        // is bound through localhost, which the host serves on every interface.
                        var address = endpoint.GetUri(factory);
                        var serviceEndpoint = AddServiceEndpoint(
                            endpoint.Contract.ContractType,
                            factory.CreateBinding(endpoint.Parameters),
                            address,
                            new UriBuilder(address) { Host = "localhost" }.Uri);
                        ConfigureEndpoint(serviceEndpoint);
                        Ts?.TraceInformation("Endpoint " + serviceEndpoint.Address);
                    }
                    catch (Exception ex)
                    {
                        Ts?.TraceException(ex, $"{nameof(AddEndpoints)} {factory.Scheme} {endpoint.BaseName}");
                    }
                }
            }
        }

        /// <summary>
        /// Makes the host, adds its endpoints and opens it. On failure the host is aborted and,
        /// unless throwOnError, null is returned.
        /// </summary>
        public static T CreateHost<T>(Func<T> factory, bool throwOnError) where T : LlServiceHost
        {
            T host = null;
            try
            {
                host = factory();
                host.ReadSettings();
                host.AddEndpoints();
                host.Open();
                return host;
            }
            catch (Exception ex)
            {
                host?.Ts?.TraceException(ex);
                host?.Abort();
                if (throwOnError)
                {
                    throw;
                }

                return null;
            }
        }
    }
}
