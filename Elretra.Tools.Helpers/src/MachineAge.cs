using System;
using System.IO;
using Microsoft.Win32;

namespace Elretra.Tools.Helpers
{
    /// <summary>
    /// How old a machine is: its Windows version first, then when its system was created.
    /// </summary>
    public class MachineAge
    {
        public DateTime Age { get; set; }

        public Version WindowsVersion { get; set; }

        /// <summary>
        /// Negative when a is an older Windows version than b.
        /// </summary>
        public static int CompareWindowsVersion(Version a, Version b)
        {
            return a.CompareTo(b);
        }

        public bool IsOlderThan(MachineAge other)
        {
            var byVersion = CompareWindowsVersion(WindowsVersion, other.WindowsVersion);
            return byVersion != 0 ? byVersion < 0 : Age < other.Age;
        }

        /// <summary>
        /// The time Windows was installed on this machine, or where the registry does not say,
        /// the creation time of the system folder.
        /// </summary>
        public static DateTime GetMyCreationTime()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                if (key?.GetValue("InstallDate") is int seconds)
                {
                    return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((uint)seconds);
                }
            }

            var systemFolder = Environment.SystemDirectory;
            return Directory.GetCreationTimeUtc(string.IsNullOrEmpty(systemFolder) ? Path.GetPathRoot(Path.GetTempPath()) : systemFolder);
        }
    }
}
