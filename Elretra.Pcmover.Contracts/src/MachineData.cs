using System.Collections.Generic;

namespace Elretra.Pcmover.Contracts
{
    public class MachineData
    {
        public int Handle { get; set; }
        public string FriendlyName { get; set; }
    }

    public class UserDetail
    {
        public string AccountName { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Pairs one account on the old machine with one on the new. Both sides use the same UserDetail
    /// shape.
    /// </summary>
    public class UserMapping
    {
        public UserDetail Old { get; set; }
        public UserDetail New { get; set; }
    }

    public class UserMappings
    {
        public IEnumerable<UserMapping> Mappings { get; set; }
        public IEnumerable<UserDetail> UnusedOnNew { get; set; }
    }

    public class DriveSpaceData
    {
        public string Drive { get; set; }
        /// <summary>
        /// TotalBytes and FreeBytes are unsigned byte counts, so neither can hold a negative value.
        /// </summary>
        public ulong TotalBytes { get; set; }
        public ulong FreeBytes { get; set; }
    }

    public class DriveSpaceRequired
    {
        public string Drive { get; set; }
        public ulong Required { get; set; }
    }

    /// <summary>
    /// Both sizes are unsigned. Subtracting Required from Available when Required is larger wraps
    /// instead of going negative: for example, Available 4 minus Required 10 gives 2^64 - 6.
    /// </summary>
    public class DriveSpaceAndNeeded
    {
        public string Drive { get; set; }
        public ulong Required { get; set; }
        public ulong Available { get; set; }
    }

    public class WindowsVersionData
    {
        public string VersionString { get; set; }
    }

    public class CategoryDefinition
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Lets the data contract serializer send a ContainerInfo where a
    /// TransferrableCategoryDefinition is declared, as in the result of TaskGetCategories. Without
    /// this the derived type is rejected during serialization.
    /// </summary>
    [System.Runtime.Serialization.KnownType(typeof(ContainerInfo))]
    public class TransferrableCategoryDefinition : CategoryDefinition
    {
    }

    /// <summary>
    /// A category that is one folder; a drive's root has a path of up to three characters.
    /// </summary>
    public class ContainerInfo : TransferrableCategoryDefinition
    {
        public string FullPath { get; set; }
    }

    public class CategoryParameters
    {
    }

    public class ApplicationData
    {
        public AppProfileType AppType { get; set; }
    }

    public class GetApplicationsParameters
    {
    }

    public class MachineDriveInfo
    {
    }

    public class NetworkInfo
    {
    }

    public class NetworkStatsData
    {
    }

    public class SecurityProductsData
    {
    }
}
