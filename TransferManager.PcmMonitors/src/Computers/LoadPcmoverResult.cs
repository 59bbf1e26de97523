namespace TransferManager.PcmMonitors.Computers
{
    /// <summary>
    /// Outcome of trying to make PCmover available on a computer.
    /// </summary>
    public enum LoadPcmoverResult
    {
        PcmoverAvailable,
        CouldNotConnectToLoader,
        LoadFailed,
        EndpointNotFound,

        // Another name of the value above.
        Success = PcmoverAvailable
    }
}
