/*
 * Lists the loader lifecycle states reported through LoaderInfo.State.
 */
namespace Elretra.PcmoverLoad.Contracts
{
    public enum LoadState
    {
        Unloading = 0,
        Unloaded = 1,
        Loading = 2,
        Loaded = 3,
        Failed = 4,
        BlackoutPeriod = 5,
        UploadingLoader = 6,
        LoaderReady = 7,

        // Other names of the values above.
        NotLoaded = Unloaded,
        NotRunning = Unloaded,
        Transition = Loading
    }
}
