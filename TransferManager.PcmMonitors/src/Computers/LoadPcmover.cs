/*
 * Result holders for loading, connecting to and issuing commands. Each ToString nests the inner
 * result when the outer one failed. For example, a CannotConnect result whose connection failed to
 * load with LoadResult X prints "CannotConnect: Not connected: LoadFailed: X".
 */
using Elretra.PcmoverLoad.Contracts;

namespace TransferManager.PcmMonitors.Computers
{
	public class LoadPcmoverResultInfo
	{
		public LoadPcmoverResult Result { get; set; }
		public LoadResult LoadResult { get; set; }

		public LoadPcmoverResultInfo(LoadPcmoverResult result)
		{
			Result = result;
			// UnknownError appears in text only if this constructor is given LoadFailed, which
			// prints "LoadFailed: UnknownError".
			LoadResult = Elretra.PcmoverLoad.Contracts.LoadResult.UnknownError;
		}

		public LoadPcmoverResultInfo(LoadResult loadResult)
		{
			// A specific load result always means the load failed.
			Result = LoadPcmoverResult.LoadFailed;
			LoadResult = loadResult;
		}

		public override string ToString()
		{
			if (Result == LoadPcmoverResult.LoadFailed) {
				return $"LoadFailed: {LoadResult}";
			}

			return Result.ToString();
		}
	}

	public class ConnectToPcmoverResultInfo
	{
		public LoadPcmoverResultInfo LoadResult { get; set; }
		public bool IsConnected { get; set; }

		public override string ToString()
		{
			if (IsConnected) {
				return "Connected";
			}

			return $"Not connected: {LoadResult}";
		}
	}

	public class IssueCommandsResultInfo
	{
		public IssueCommandsResult Result { get; set; }
		public ConnectToPcmoverResultInfo ConnectionResult { get; set; }

		public override string ToString()
		{
			if (Result == IssueCommandsResult.CannotConnect) {
				return $"CannotConnect: {ConnectionResult}";
			}

			return Result.ToString();
		}
	}
}
