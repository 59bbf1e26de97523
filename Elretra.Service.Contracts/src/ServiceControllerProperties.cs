namespace Elretra.Service.Contracts
{
    /// <summary>
    /// Names of the controller properties that the service keeps for its clients.
    /// </summary>
    public static class ServiceControllerProperties
    {
        /// <summary>
        /// The handle of the last transfer method that became ready.
        /// </summary>
        public const string Service_LastReadyTmhProperty = "Service_LastReadyTmh";
    }
}
