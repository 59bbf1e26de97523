/*
 * Classifies a discovered WCF endpoint by its contract names, recording the type, address and host
 * name from the first contract that matches a known namespace and name.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Discovery;

namespace Elretra.PcmoverUnified.Service
{
	public enum UnifiedEndpointType
	{
		/// <summary>
		/// Zero, so an instance whose constructor finds no match keeps Invalid and reports IsValid
		/// false.
		/// </summary>
		Invalid = 0,
		LoaderService,
		LoaderUi,
		PcmoverControl,
		DownloadControl
	}
	public class UnifiedEndpointAddress
	{
		public bool IsValid { get { return Type != UnifiedEndpointType.Invalid; } }

		public UnifiedEndpointType Type { get; }
		public EndpointAddress Address { get; }

		public string HostName { get; private set; }

		public UnifiedEndpointAddress(EndpointDiscoveryMetadata edm)
		{
			
			// Example: metadata listing IPcmoverControl under the services contracts namespace
			// sets Type to PcmoverControl, then the check below copies edm.Address and its
			// Uri.Host and stops the loop; unknown names or namespaces leave Type as Invalid and
			// the scan moves to the next contract.
			foreach (var contractType in edm.ContractTypeNames)
			{
				switch ( contractType.Namespace )
				{
					case "http://elretra.com/services/pcmoverloadercontracts/v2.0056":
					{
						switch ( contractType.Name )
						{
							case "IPcmoverLoaderService":
								Type = UnifiedEndpointType.LoaderService;
								break;

							case "IPcmoverLoaderUi":
								Type = UnifiedEndpointType.LoaderUi;
								break;
						}
					}
						break;
					
					case "http://elretra.com/services/contracts/v2.0056":
						switch ( contractType.Name)
						{
							case "IPcmoverControl":
							Type = UnifiedEndpointType.PcmoverControl;
								break;
						}
						break;

					case "http://elretra.com/services/downloadcontracts/v2.0056":
						switch (contractType.Name)
						{
							case "IDownloadControl":
								Type = UnifiedEndpointType.DownloadControl;
								break;
						}
						break;
				}

				if ( IsValid )
				{
					Address = edm.Address;
					HostName = Address.Uri.Host;
					break;
				}
			}
		}
		public override string ToString()
		{
			// Address stays null when no contract matched.
			if (Address == null)
				return "null";
			return Address.ToString();
		}
	}
}
