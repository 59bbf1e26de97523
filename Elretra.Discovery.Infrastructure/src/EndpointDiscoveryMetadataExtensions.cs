using System.Linq;
using System.ServiceModel.Discovery;

namespace Elretra.Discovery.Infrastructure
{
    public static class EndpointDiscoveryMetadataExtensions
    {
        /// <summary>
        /// The first contract's name and the address, for traces.
        /// </summary>
        public static string GetFriendlyName(this EndpointDiscoveryMetadata edm)
        {
            return $"{edm.ContractTypeNames.FirstOrDefault()?.Name} at {edm.Address?.Uri}";
        }
    }
}
