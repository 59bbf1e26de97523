using System;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// Tells the schemes that run scripts on the target (WMI, EMA) from the WCF ones.
    /// </summary>
    public static class SchemeHelper
    {
        public enum ConnectionType
        {
            Wcf,
            Secure
        }

        public static bool IsScriptConnectionType(string scheme)
        {
            return scheme == LlEndpoint.UriSchemeWmi || scheme == LlEndpoint.UriSchemeEma;
        }

        public static bool IsScriptConnectionType(this Uri uri)
        {
            return IsScriptConnectionType(uri?.Scheme);
        }

        public static bool IsScriptConnectionType(ConnectionType connectionType)
        {
            return connectionType != ConnectionType.Wcf;
        }
    }
}
