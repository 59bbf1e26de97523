namespace PCmover.Infrastructure
{
    /// <summary>
    /// The policy a transfer runs by: its text, or the policy it was loaded into, or its file.
    /// </summary>
    public class PolicyInfo
    {
        public string PolicyString { get; set; }

        public DefaultPolicy Policy { get; set; }

        public string PolicyPath { get; set; }
    }
}
