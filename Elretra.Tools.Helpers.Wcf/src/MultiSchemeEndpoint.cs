using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// One service known by several addresses, one per scheme; Endpoint is the address of the
    /// first scheme, in the order they were added, that has one.
    /// </summary>
    public class MultiSchemeEndpoint
    {
        private readonly List<string> _schemes = new List<string>();
        private readonly Dictionary<string, EndpointAddress> _endpoints = new Dictionary<string, EndpointAddress>();

        protected void AddScheme(string scheme)
        {
            _schemes.Add(scheme);
        }

        public EndpointAddress GetEndpoint(string scheme)
        {
            return _endpoints.TryGetValue(scheme, out var endpoint) ? endpoint : null;
        }

        public EndpointAddress Endpoint => _schemes.Select(GetEndpoint).FirstOrDefault(e => e != null);

        /// <summary>
        /// Keeps the address under its scheme; true when the addresses held change.
        /// </summary>
        public bool SetEndpoint(EndpointAddress endpoint)
        {
            var scheme = endpoint.Uri.Scheme;
            if (!_schemes.Contains(scheme) || GetEndpoint(scheme) == endpoint)
            {
                return false;
            }

            _endpoints[scheme] = endpoint;
            return true;
        }

        /// <summary>
        /// Forgets the address; true when it was held.
        /// </summary>
        public bool RemoveEndpoint(EndpointAddress endpoint)
        {
            var scheme = endpoint.Uri.Scheme;
            return GetEndpoint(scheme) == endpoint && _endpoints.Remove(scheme);
        }
    }
}
