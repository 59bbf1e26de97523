namespace TransferManager.PcmMonitors.Transfers
{
    /// <summary>
    /// Final or current outcome of a driven transfer.
    /// </summary>
    public enum TransferResultEnum
    {
        InProgress,
        Lost,
        Canceled,
        Succeeded,
        Failed,

        // Other names of the values above.
        Cancelled = Canceled,
        Complete = Succeeded,
        Fail = Failed
    }
}
