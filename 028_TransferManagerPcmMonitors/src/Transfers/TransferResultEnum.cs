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
        Failed
    }
}
