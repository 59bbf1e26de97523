/*
 * Plain container for a relay name, key name, key, an encryption flag and salt.
 */
namespace Elretra.Tools.Helpers.Wcf.AzureRelay
{
	public class AzureRelayData
	{
		public string RelayName { get; set; }
		public string KeyName { get; set; }
		public string Key { get; set; }
		public bool Encrypted { get; set; }
		public byte[] Salt { get; set; }
	}
}
