using System;

namespace Elretra.Service.Contracts
{
    /// <summary>
    /// Why Windows wants a restart before software is installed.
    /// </summary>
    [Flags]
    public enum RebootPendingReasons
    {
        None = 0,
        ComponentBasedServicing = 1,
        WindowsUpdate = 2,
        PendingFileRename = 4
    }
}
