using System;
using System.Linq;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// The parts of an endpoint address: scheme://Host[:Port]/BaseName/Parameters/Version/ContractName,
    /// where Parameters may hold several segments (for example "none/none").
    /// </summary>
    public class LlUriProperties
    {
        public LlUriProperties(string scheme)
        {
            Scheme = scheme;
        }

        public string Scheme { get; }

        public string Host { get; set; }

        /// <summary>
        /// -1 makes UriBuilder leave the port out, so the scheme's default applies.
        /// </summary>
        public int Port { get; set; } = -1;

        public string BaseName { get; set; }

        public string Parameters { get; set; }

        public string Version { get; set; }

        public string ContractName { get; set; }

        public virtual Uri Uri
        {
            get
            {
                // Empty parts are skipped, so no "//" appears in the path.
                var segments = new[] { BaseName, Parameters, Version, ContractName }.Where(s => !string.IsNullOrEmpty(s));
                return new UriBuilder(Scheme, Host, Port, string.Join("/", segments)).Uri;
            }
            set
            {
                Host = value.Host;
                // A default port maps back to -1, so rebuilding Uri adds no explicit port.
                Port = value.IsDefaultPort ? -1 : value.Port;
                var segments = value.AbsolutePath.Trim('/').Split('/');
                BaseName = segments[0];
                ContractName = segments.Length > 1 ? segments[segments.Length - 1] : null;
                Version = segments.Length > 2 ? segments[segments.Length - 2] : null;
                // "/pcmoverservice/none/none/ver/control" gives BaseName "pcmoverservice",
                // Parameters "none/none", Version "ver" and ContractName "control". With fewer
                // than four segments, Parameters is "".
                Parameters = string.Join("/", segments.Skip(1).Take(segments.Length - 3));
            }
        }
    }
}
