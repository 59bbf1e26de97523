using System.Net;

namespace Elretra.Tools.Helpers
{
    public static class NetworkHelper
    {
        /// <summary>
        /// This machine's name as the services on it put it in their addresses.
        /// </summary>
        public static string LocalHostName => Dns.GetHostName();
    }
}
