namespace Elretra.Pcmover.Contracts
{
    public class PcmoverStatusInfo
    {
        public PcmoverState State { get; set; }
        public bool HasController { get; set; }
        public int NumCallbacksPending { get; set; }
    }

    public class InitPcmoverData
    {
        public PcmoverEdition Edition { get; set; }

        /// <summary>
        /// "*SPF*" names the policy already sent with SetPolicy.
        /// </summary>
        public string PolicyFile { get; set; }
    }

    /// <summary>
    /// A page of a long list or text: MaxCount items from StartIndex.
    /// </summary>
    public class RequestedPage
    {
        public int StartIndex { get; set; }
        public int MaxCount { get; set; }
    }

    public class PolicyData
    {
        public ConnectionPolicyData Connection { get; set; } = new ConnectionPolicyData();
    }

    /// <summary>
    /// Without a policy, network connections are allowed.
    /// </summary>
    public class ConnectionPolicyData
    {
        public ConnectionPolicyMethods EnabledMethods { get; set; } = ConnectionPolicyMethods.SocketUsingRendezvous;
        public NetworkPolicyData Network { get; set; } = new NetworkPolicyData();
    }

    public class NetworkPolicyData
    {
        public SSLFlags SslFlags { get; set; }
    }

    public class SerialNumberInfo
    {
        public SerialNumberInfoResult Result { get; set; }
        public string ProxyUrl { get; set; }
    }

    public class AppUpdateData
    {
        public bool Checked { get; set; }
    }

    public class EngineLogData
    {
    }

    public class TestParameterData
    {
    }

    public class TestResultData
    {
    }
}
