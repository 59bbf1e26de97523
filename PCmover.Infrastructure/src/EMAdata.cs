using System.Collections.Generic;
using System.Threading.Tasks;
using IntelEMA;

namespace PCmover.Infrastructure
{
    /// <summary>
    /// The one connection of this program to the Intel EMA server, shared by everything that uses
    /// EMA; an instance only names the client that uses it.
    /// </summary>
    public class EMAdata
    {
        public EMAdata(string clientName)
        {
            ClientName = clientName;
        }

        public string ClientName { get; }

        public static EMAAPI emapi { get; private set; }

        public static string server { get; set; }

        public static string username { get; set; }

        public static string password { get; set; }

        public static bool loginFailed { get; set; }

        public static bool IsInitialized => emapi != null;

        public static bool IsAuthenticated => emapi?.IsAuthenticated == true;

        /// <summary>
        /// Takes the server that was set: a connection to another server is dropped.
        /// </summary>
        public static void SetEMASettings()
        {
            if (emapi != null && emapi.Server != server)
            {
                emapi = null;
            }
        }

        public static Task InitializeEma()
        {
            emapi = new EMAAPI(server);
            return Task.CompletedTask;
        }

        public static Task<List<EndpointData>> GetEndpoints() => emapi.GetEndpointsAsync();

        public static Task<List<EndpointGroup>> GetEndpointGroupListAsync() => emapi.GetEndpointGroupsAsync();

        /// <summary>
        /// The computers whose EMA agent has a script host.
        /// </summary>
        public static async Task<List<string>> GetScriptComputers()
        {
            var computers = new List<string>();
            foreach (var endpoint in await GetEndpoints())
            {
                if (await emapi.DoGetScriptInstanceAsync(endpoint) != -1)
                {
                    computers.Add(endpoint.ComputerName);
                }
            }

            return computers;
        }
    }
}
