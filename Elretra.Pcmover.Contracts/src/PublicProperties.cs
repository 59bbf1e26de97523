namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Names of the engine's public properties that its clients agree on, and their values.
    /// </summary>
    public static class PublicProperties
    {
        /// <summary>
        /// Who controls the engine.
        /// </summary>
        public const string ControllerProperty = "Controller";

        /// <summary>
        /// The host name of the other computer of the transfer.
        /// </summary>
        public const string ConfiguredTargetProperty = "ConfiguredTarget";

        /// <summary>
        /// Whether this computer is the source or the destination of the transfer.
        /// </summary>
        public const string SrcOrDstProperty = "SrcOrDst";

        public const string SrcValue = "Src";

        public const string IsSingleMachineModeProperty = "IsSingleMachineMode";

        /// <summary>
        /// The transfer's id, the same on both computers.
        /// </summary>
        public const string TransferIdProperty = "TransferId";
    }

    /// <summary>
    /// How the engine's public properties write their values.
    /// </summary>
    public static class PcmoverProperties
    {
        public static string TrueFalseValue(bool value) => value ? "True" : "False";

        /// <summary>
        /// The number that a property holds; null when it holds none.
        /// </summary>
        public static int? GetNullableInt(string value) => int.TryParse(value, out var i) ? i : (int?)null;
    }
}
