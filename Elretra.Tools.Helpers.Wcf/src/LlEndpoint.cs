using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// One service endpoint, reachable by each scheme its binding factories offer. Its address is
    /// scheme://Host:port/BaseName/Parameters/Version/ContractName; setting Uri parses such an
    /// address and picks the binding for its scheme.
    /// </summary>
    public class LlEndpoint
    {
        public const string UriSchemeServiceBus = "sb";
        public const string UriSchemeWmi = "wmi";
        public const string UriSchemeEma = "ema";

        private readonly Dictionary<string, int> _ports = new Dictionary<string, int>();
        private int _port = -1;
        private string _version;
        private string _contractName;

        public LlEndpoint(IEnumerable<BindingFactory> factories)
        {
            Factories = factories.ToList();
        }

        public IList<BindingFactory> Factories { get; }

        public string Host { get; set; } = "localhost";

        public string BaseName { get; set; }

        public string Parameters { get; set; } = "none/none";

        public ContractInfo Contract { get; set; }

        public Binding Binding { get; set; }

        protected void SetPort(string scheme, int port)
        {
            _ports[scheme] = port;
        }

        public int GetPort(string scheme)
        {
            return _ports.TryGetValue(scheme, out var port) ? port : -1;
        }

        /// <summary>
        /// The address for the current binding's scheme, or null with no binding or no valid host.
        /// </summary>
        public Uri Uri
        {
            get
            {
                var factory = Binding == null ? null : Factories.FirstOrDefault(f => f.Type == Binding.GetType());
                return factory == null ? null : GetUri(factory);
            }
            set
            {
                var factory = Factories.FirstOrDefault(f => f.Scheme == value.Scheme);
                var properties = factory?.GetUriProperties() ?? new LlUriProperties(value.Scheme);
                properties.Uri = value;
                Host = properties.Host;
                _port = properties.Port;
                BaseName = properties.BaseName;
                Parameters = properties.Parameters;
                _version = properties.Version;
                _contractName = properties.ContractName;
                Binding = factory?.CreateBinding(Parameters);
            }
        }

        public Uri GetUri(BindingFactory factory)
        {
            if (Uri.CheckHostName(Host) == UriHostNameType.Unknown)
                return null;
            var properties = factory.GetUriProperties();
            properties.Host = Host;
            properties.Port = _port != -1 ? _port : GetPort(factory.Scheme);
            properties.BaseName = BaseName;
            properties.Parameters = Parameters;
            properties.Version = _version ?? Contract?.Version;
            properties.ContractName = _contractName ?? Contract?.ContractName;
            return properties.Uri;
        }

        public EndpointAddress EndpointAddress
        {
            get
            {
                var uri = Uri;
                return uri == null ? null : new EndpointAddress(uri);
            }
        }

        /// <summary>
        /// True when an address set through Uri names this endpoint's contract and version.
        /// </summary>
        public bool IsValidContract =>
            Contract != null
            && (_version ?? Contract.Version) == Contract.Version
            && (_contractName ?? Contract.ContractName) == Contract.ContractName;

        /// <summary>
        /// Makes the binding of the given type, or null when no factory here makes it.
        /// </summary>
        public Binding CreateBindingFromType(Type bindingType, string parameters = null)
        {
            return Factories.FirstOrDefault(f => f.Type == bindingType)?.CreateBinding(parameters ?? Parameters);
        }
    }
}
