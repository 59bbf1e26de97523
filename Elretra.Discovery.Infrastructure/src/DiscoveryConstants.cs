using System;

namespace Elretra.Discovery.Infrastructure
{
    public static class DiscoveryConstants
    {
        public const string DiscoveryServiceScheme = "net.tcp";

        /// <summary>
        /// Milliseconds between discovery passes.
        /// </summary>
        public const int DiscoveryRetryTime = 30000;

        /// <summary>
        /// Passes in a row that may miss an endpoint before it counts as gone.
        /// </summary>
        public const int DiscoveryMissedLimit = 3;
    }
}
