using System;

namespace Elretra.Tools.Helpers
{
    public static class CodeHelper
    {
        /// <summary>
        /// Cleans a path given on a command line: a quoted path that ends in a backslash reaches
        /// the program with a stray quote (C:\dir\" becomes C:\dir"), so quotes are trimmed.
        /// </summary>
        public static string FixPathParameter(string path)
        {
            return path?.Trim().Trim('"');
        }

        /// <summary>
        /// Runs an action whose failure the caller does not care about.
        /// </summary>
        public static void trycatch(Action action)
        {
            trycatch(null, action);
        }

        public static void trycatch(LlTraceSource ts, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                ts?.TraceException(ex, action.Method.Name);
            }
        }
    }
}
