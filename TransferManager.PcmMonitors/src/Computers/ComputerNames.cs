namespace TransferManager.PcmMonitors.Computers
{
	public class ComputerNames : IComputerNames
	{
		public string HostName { get; set; }

		public string MachineName { get; set; }

		public string DisplayName => GetDisplayName(HostName, MachineName);

		public static string GetDisplayName(string hostName, string machineName)
		{
			// When the names match ignoring case, or there is no machine name, the host name is
			// shown alone; otherwise the result is "machine (host)".
			if (string.IsNullOrEmpty(machineName) || string.Compare(machineName, hostName, ignoreCase: true) == 0) return hostName;
			return machineName + " (" + hostName + ")";
		}

		public ComputerNames()
		{
		}

		public ComputerNames(IComputerNames other)
		{
			SetNames(other);
		}

		/// <summary>
		/// A null source clears both names.
		/// </summary>
		public void SetNames(IComputerNames other)
		{
			HostName = other?.HostName;
			MachineName = other?.MachineName;
		}
	}
}
