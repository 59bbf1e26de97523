/*
 * Carries a snapshot of a loader and a text round trip for it. ToString always writes five base
 * fields as "Name: value" lines and adds optional ones only when their flag in ValidProperties is
 * set. The string constructor splits that text on newlines and sets each named property, turning
 * on the flag for each optional field it meets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Elretra.Service.Contracts;

namespace Elretra.PcmoverLoad.Contracts
{
	public class LoaderInfo
	{
		public LoaderInfo()
		{
		}

		/// <summary>
		/// Marks which optional fields hold meaningful data; the base fields are always written.
		/// </summary>
		public LoaderInfoFlags ValidProperties { get; set; }

		public bool IsService { get; set; }

		public DateTime StartTime { get; set; }

		public LoadState State { get; set; }

		public Version WindowsVersion { get; set; }

		public string MachineName { get; set; }

		public string PcmoverPath { get; set; }

		public bool IsPcmoverAccessible { get; set; }

		public DateTime CreationTime { get; set; }

		public RebootPendingReasons RebootPending { get; set; }

		public IDictionary EnvironmentVariables { get; set; }

		public override string ToString()
		{
			string returnValue =
				string.Format("IsService: {0}\nStartTime: {1}\nState: {2}\nWindowsVersion: {3}\nMachineName: {4}", IsService, StartTime, State, WindowsVersion, MachineName);

			if (ValidProperties.HasFlag(LoaderInfoFlags.PcmoverPath))
			{
				returnValue += string.Format("\nPcmoverPath: {0}\nIsPcmoverAccessible: {1}", PcmoverPath, IsPcmoverAccessible);
			}

			if (ValidProperties.HasFlag(LoaderInfoFlags.CreationTime))
			{
				returnValue += string.Format("\nCreationTime: {0}", CreationTime);

			}

			if (ValidProperties.HasFlag(LoaderInfoFlags.RebootPending))
			{
				returnValue += string.Format("\nRebootPending: {0}", RebootPending);
			}

			if (ValidProperties.HasFlag(LoaderInfoFlags.EnvironmentVariables))
			{
				// Only the key count is written, so EnvironmentVariables must be non-null whenever
				// this flag is set.
				returnValue += string.Format("\nEnvironmentVariables: {0}", EnvironmentVariables.Keys.Count);
			}

			return returnValue;
		}

		public LoaderInfo(string text)
		{
			string[] separator = { "\n" };
			string[] lines = text.Split(separator, StringSplitOptions.RemoveEmptyEntries);

			foreach (string line in lines)
			{
				// The split is at the first colon only, so time values such as "10:30:00" stay
				// whole; "WindowsVersion: 10.0" gives name "WindowsVersion" and value "10.0" after
				// Trim.
				int index = line.IndexOf(':');

				if (index != -1)
				{
					string name = line.Substring(0, index);
					string value = line.Substring(index + 1).Trim();

					switch (name)
					{
						case "IsService":
							IsService = bool.Parse(value);
							break;

						case "StartTime":
							// Parsing uses the current culture, so the round trip holds only when
							// both sides share the culture used by string.Format.
							StartTime = DateTime.Parse(value);
							break;

						case "State":
							State = (LoadState)Enum.Parse(typeof(LoadState), value);
							break;

						case "WindowsVersion":
							WindowsVersion = new Version(value);
							break;

						case "MachineName":
							MachineName = value;
							break;

						case "PcmoverPath":
							ValidProperties |= LoaderInfoFlags.PcmoverPath;
							PcmoverPath = value;
							break;

						case "IsPcmoverAccessible":
							// Both path lines set the same flag, matching ToString, which writes
							// them together.
							ValidProperties |= LoaderInfoFlags.PcmoverPath;
							IsPcmoverAccessible = bool.Parse(value);
							break;

						case "CreationTime":
							ValidProperties |= LoaderInfoFlags.CreationTime;
							CreationTime = DateTime.Parse(value);
							break;

						case "RebootPending":
							ValidProperties |= LoaderInfoFlags.RebootPending;
							RebootPending = (RebootPendingReasons)Enum.Parse(typeof(RebootPendingReasons), value);
							break;

						case "EnvironmentVariables":
							ValidProperties |= LoaderInfoFlags.EnvironmentVariables;
							// Only a count was written, so the variables come back as an empty
							// dictionary.
							EnvironmentVariables = new Dictionary<string, string>();
							break;

						default:
							// The name is not trimmed, so an unknown or space-prefixed name aborts
							// the whole parse.
							throw new ArgumentException("Invalid property " + name + " for new LoaderInfo object");
					}
				}
			}
		}
	}
}
