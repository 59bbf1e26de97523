using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace PCmover.Infrastructure
{
    /// <summary>
    /// A policy file (.pol): the XML document that the engine is given to run a transfer by, with
    /// the parts that the console and the wizard read or set; the rest of the file is kept as it is.
    /// </summary>
    [XmlRoot("Policy")]
    public class DefaultPolicy
    {
        /// <summary>
        /// The type of the policy made when no policy file is given.
        /// </summary>
        public static readonly string DefaultPolicyType = "Default";

        public DefaultPolicy()
        {
        }

        public DefaultPolicy(string policyType)
        {
            Type = policyType;
        }

        [XmlAttribute]
        public string Type { get; set; }

        public EnginePolicy enginePolicy { get; set; } = new EnginePolicy();

        public FindPCPagePolicy findPCPagePolicy { get; set; } = new FindPCPagePolicy();

        [XmlAnyElement]
        public XmlElement[] Other { get; set; }

        /// <summary>
        /// Null when there is no policy at that path.
        /// </summary>
        public static DefaultPolicy Load(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            using (var reader = File.OpenText(path))
                return (DefaultPolicy)new XmlSerializer(typeof(DefaultPolicy)).Deserialize(reader);
        }

        public string GetPolicyString()
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(DefaultPolicy)).Serialize(writer, this);
                return writer.ToString();
            }
        }
    }

    public class EnginePolicy
    {
        public UserMapPolicy UserMap { get; set; } = new UserMapPolicy();

        public RegistrationPolicy Registration { get; set; } = new RegistrationPolicy();

        public ConnectionPolicy Connection { get; set; } = new ConnectionPolicy();

        /// <summary>
        /// The policy's secrets are encrypted the FIPS way.
        /// </summary>
        public bool UseFips { get; set; }

        [XmlAnyElement]
        public XmlElement[] Other { get; set; }

        public class ConnectionPolicy
        {
            public EMA Ema { get; set; } = new EMA();

            [XmlAnyElement]
            public XmlElement[] Other { get; set; }

            /// <summary>
            /// The Intel EMA server that the vPro computers are found through.
            /// </summary>
            public class EMA
            {
                public string ServerURL { get; set; }

                public string Username { get; set; }

                public string Password { get; set; }
            }
        }
    }

    public class UserMapPolicy
    {
        /// <summary>
        /// When the users' transfer may be put off to their next log-on.
        /// </summary>
        public string DeferUser { get; set; }

        [XmlAnyElement]
        public XmlElement[] Other { get; set; }
    }

    public class RegistrationPolicy
    {
        public string Name { get; set; }

        public string Email { get; set; }

        public EncryptedValue SerialNumber { get; set; } = new EncryptedValue();

        [XmlAnyElement]
        public XmlElement[] Other { get; set; }
    }

    /// <summary>
    /// A value kept encrypted in the policy.
    /// </summary>
    public class EncryptedValue
    {
        [XmlText]
        public string Value { get; set; }
    }

    public class FindPCPagePolicy
    {
        public bool ShowVproLink { get; set; } = true;

        [XmlAnyElement]
        public XmlElement[] Other { get; set; }
    }
}
