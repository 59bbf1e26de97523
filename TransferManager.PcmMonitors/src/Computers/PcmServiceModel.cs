/*
 * Wraps one service address as a model with an upper-cased host name, its endpoints, and an id
 * drawn from a static counter shared by all instances.
 */
using System;
using TransferManager.Infrastructure;

namespace TransferManager.PcmMonitors.Computers
{
    public class PcmServiceModel
    {
        public PcmoverEndpoints Endpoints { get; } = new PcmoverEndpoints();
        public string HostName { get; }
        public int ModelId { get; }

        /// <summary>
        /// ONLY FOR DESIGN, errors if in run-time code.
        /// </summary>
        [Obsolete("For design only", true)]
        public PcmServiceModel()
        {
            HostName = "DESIGN";

        }

        public PcmServiceModel( PcmoverEndpointAddress pcmAddress )
        {

            HostName = pcmAddress.HostName.ToUpper();
            // Post-increment hands out 1, then 2, and so on; the design constructor leaves ModelId
            // at 0.
            ModelId = _nextId++;
            Endpoints.Set( pcmAddress );
        }


        private static int _nextId = 1;
    }
}
