namespace Elretra.PcmoverLoad.Contracts
{
    /// <summary>
    /// Zero is Unloading, so a default-initialised LoadState reads as Unloading.
    /// </summary>
    public enum LoadState
    {
        Unloading = 0,
        Unloaded = 1,
        Loading = 2,
        Loaded = 3
    }
}
