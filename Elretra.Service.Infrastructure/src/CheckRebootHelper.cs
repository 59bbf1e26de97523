using System;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using Microsoft.Win32;

namespace Elretra.Service.Infrastructure
{
    public static class CheckRebootHelper
    {
        /// <summary>
        /// Reads the registry marks that Windows servicing, Windows Update and pending file
        /// renames leave until the next restart.
        /// </summary>
        public static RebootPendingReasons GetRebootPendingReasons(LlTraceSource ts)
        {
            // Flags combine, so several reasons can be pending at once.
            var reasons = RebootPendingReasons.None;
            try
            {
                // The 64-bit view keeps a 32-bit process from reading redirected WOW6432Node
                // copies of these keys.
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    // Only the key's presence counts; its contents are not read.
                    if (hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending") != null)
                    {
                        reasons |= RebootPendingReasons.ComponentBasedServicing;
                    }

                    if (hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired") != null)
                    {
                        reasons |= RebootPendingReasons.WindowsUpdate;
                    }

                    using (var sessionManager = hklm.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager"))
                    {
                        // A missing Session Manager key counts as no pending renames.
                        if (sessionManager?.GetValue("PendingFileRenameOperations") != null)
                        {
                            reasons |= RebootPendingReasons.PendingFileRename;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced, and the reasons found before the failure are still
                // returned.
                ts?.TraceException(ex);
            }

            return reasons;
        }
    }
}
