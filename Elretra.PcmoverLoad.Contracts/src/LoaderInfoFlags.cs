using System;

namespace Elretra.PcmoverLoad.Contracts
{
    [Flags]
    public enum LoaderInfoFlags
    {
        Base = 0,
        PcmoverPath = 1,
		CreationTime = 2,
		RebootPending = 4,
		EnvironmentVariables = 8,

		/// <summary>
		/// Union of every optional flag; a new flag must be added here too.
		/// </summary>
		All = 0xF,

		// Other names of the values above.
		SystemCreationTime = CreationTime,
		SystemEnvVar = EnvironmentVariables,
		GetFullInfo = All,

		/// <summary>
		/// What changes while a loader runs: only RebootPending.
		/// </summary>
		Refresh = RebootPending
	}
}
