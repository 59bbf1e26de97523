using System.Collections;
using System.Collections.Generic;

namespace Elretra.Tools.Helpers
{
    /// <summary>
    /// A caller's environment block, to be applied to a process started on its behalf.
    /// </summary>
    public class EnvLookup
    {
        /// <summary>
        /// Variables whose value depends on whether the process is 32 or 64 bit, so they must not
        /// be copied from one process to another.
        /// </summary>
        public static readonly HashSet<string> Excluded6432Vars = new HashSet<string>
        {
            "PROCESSOR_ARCHITECTURE",
            "PROCESSOR_ARCHITEW6432",
            "PROGRAMFILES",
            "PROGRAMFILES(X86)",
            "PROGRAMW6432",
            "COMMONPROGRAMFILES",
            "COMMONPROGRAMFILES(X86)",
            "COMMONPROGRAMW6432"
        };

        public EnvLookup(IDictionary environment)
        {
            Environment = environment;
        }

        public IDictionary Environment { get; }
    }
}
