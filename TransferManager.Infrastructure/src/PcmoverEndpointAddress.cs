using System;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using Elretra.Tools.Helpers.Wcf;

namespace TransferManager.Infrastructure
{
    public enum PcmoverEndpointType
    {
        Invalid,
        LoaderService,
        LoaderUi,
        PcmoverQuery,
        PcmoverMonitor,
        PcmoverControl,
        DownloadQuery,
        DownloadMonitor,
        DownloadControl,
        Unified,

        // Other names of the values above.
        Query = PcmoverQuery,
        /// <summary>
        /// DisplayName prints Type, and for a value with two names either name may be printed.
        /// </summary>
        Monitor = PcmoverMonitor,
        Control = PcmoverControl
    }

    /// <summary>
    /// A service endpoint of a computer, known by discovery or added by hand; its address tells
    /// which service and contract it is (BaseName/Parameters/Version/ContractName).
    /// </summary>
    public class PcmoverEndpointAddress
    {
        /// <summary>
        /// Only addresses whose version is exactly this string get a type; any other version gives
        /// Invalid.
        /// </summary>
        private const string Version = "v2.0056";

        public PcmoverEndpointAddress(PcmoverEndpointType type, EndpointAddress address, bool isAdded)
        {
            Type = type;
            Address = address;
            IsAdded = isAdded;
            // Uses the local clock; callers may move it forward when discovery sees the endpoint
            // again.
            DiscoveryTime = DateTime.Now;
        }

        public PcmoverEndpointAddress(EndpointAddress address, bool isAdded) : this(TypeOf(address), address, isAdded)
        {
        }

        /// <summary>
        /// edm must not be null, since its Address is read at once.
        /// </summary>
        public PcmoverEndpointAddress(EndpointDiscoveryMetadata edm, bool isAdded) : this(edm.Address, isAdded)
        {
        }

        public PcmoverEndpointType Type { get; }

        public EndpointAddress Address { get; }

        /// <summary>
        /// True for an endpoint added by hand rather than discovered.
        /// </summary>
        public bool IsAdded { get; }

        public bool IsValid => Type != PcmoverEndpointType.Invalid;

        /// <summary>
        /// A null Address is accepted by the constructors (Type is then Invalid) but makes this and
        /// DisplayName throw.
        /// </summary>
        public string HostName => Address.Uri.Host;

        public string DisplayName => $"{Type} {Address.Uri}";

        public DateTime DiscoveryTime { get; set; }

        /// <summary>
        /// Discovery passes in a row that did not see the endpoint.
        /// </summary>
        public int MissedDiscoveryCount { get; set; }

        private static PcmoverEndpointType TypeOf(EndpointAddress address)
        {
            // A null address or URI gives Invalid rather than throwing.
            var uri = address?.Uri;
            if (uri == null)
                return PcmoverEndpointType.Invalid;
            var properties = new LlUriProperties(uri.Scheme) { Uri = uri };
            if (properties.Version != Version)
                return PcmoverEndpointType.Invalid;
            // Matched exactly as LlUriProperties gives the parts, case-sensitively; for example
            // "pcmoverservice" and "monitor" make "pcmoverservice/monitor", a PcmoverMonitor.
            switch (properties.BaseName + "/" + properties.ContractName)
            {
                case "pcmoverloaderservice/load": return PcmoverEndpointType.LoaderService;
                case "pcmoverloaderui/load": return PcmoverEndpointType.LoaderUi;
                case "pcmoverservice/query": return PcmoverEndpointType.PcmoverQuery;
                case "pcmoverservice/monitor": return PcmoverEndpointType.PcmoverMonitor;
                case "pcmoverservice/control": return PcmoverEndpointType.PcmoverControl;
                case "downloadservice/query": return PcmoverEndpointType.DownloadQuery;
                case "downloadservice/monitor": return PcmoverEndpointType.DownloadMonitor;
                case "downloadservice/control": return PcmoverEndpointType.DownloadControl;
                case "pcmoverunified/unified": return PcmoverEndpointType.Unified;
                default: return PcmoverEndpointType.Invalid;
            }
        }
    }
}
