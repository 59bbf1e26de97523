/*
 * Plain data about transfer methods: a method's handle and the connection it uses, the settings of
 * a network method, and the SSL state of a link, which holds the peer's certificate as raw bytes
 * and whether that certificate is valid.
 */
namespace Elretra.Pcmover.Contracts
{
    public class TransferMethodData
    {
        public int Handle { get; set; }
        public ConnectionInfo Connection { get; set; }
    }

    public class NetworkTransferMethodInfo
    {
        public bool bSecure { get; set; }

        /// <summary>
        /// The password that the other computer must give to connect; null for none.
        /// </summary>
        public string Password { get; set; }
    }

    public class SslInfo
    {
        public bool IsSecure { get; set; }
        public SSLState State { get; set; }
        public bool IsCertificateValid { get; set; }
        public byte[] PeerCertificate { get; set; }
    }

    public class FileTransferMethodInfo
    {
    }

    public class ImageMapData
    {
    }

    public class WinUpgradeTransferMethodInfo
    {
    }
}
